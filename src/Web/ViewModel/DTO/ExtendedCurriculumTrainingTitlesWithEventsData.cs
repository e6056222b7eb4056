/*
 * Plain data holders for curriculum training titles, their training events and tree nodes loaded
 * on demand; none of them has behavior of its own. A title record holds the selected event as a
 * string, the entered expectations and two checkbox states, alongside a list of event records.
 */
using System;
using System.Collections.Generic;
using Veldabex.Web.ViewModel.DTO.React;

namespace Veldabex.Web.ViewModel.DTO
{
    public class ExtendedCurriculumTrainingTitlesWithEventsData
    {
        public Guid id { get; set; }
        public string title { get; set; }
        public string selectedTrainingEvent { get; set; }
        public string expectations { get; set; }
        public bool isCancellationPolicyChecked { get; set; }
        public bool isRequirementsChecked { get; set; }
        public List<ExtendedCurriculumTrainingEventReactData> trainingEventExtendedCurriculumData { get; set; }
    }

    /// <summary>
    /// Checkable and Checked are independent booleans; nothing here keeps Checked false when
    /// Checkable is false.
    /// </summary>
    public class LoadOnDemandTreeNodeData
    {
        public string Text { get; set; }

        public string Value { get; set; }
        
        public int ExpandMode { get; set; }

        public bool Checked { get; set; }

        public bool Checkable { get; set; }
    }

    public class ExtendedCurriculumTrainingEventData
    {
        public Guid ItemId { get; set; }
        public Guid id { get; set; }
        public Guid ModuleId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Most event fields are nullable, so null means the value was not supplied rather than
        /// zero, false or a minimum date.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Location { get; set; }
        public string Hotel { get; set; }
        public int? EducationTime { get; set; }
        public string TrainingEventUserStatus { get; set; }
        public int? FreeSeatsCount { get; set; }
        public int? WaitListCount { get; set; }
        public int? FreeWaitListCount { get; set; }
        public string NavigationUrl { get; set; }
        public DateTime? LatestCancelation { get; set; }
        public DateTime? LatestBookingDate { get; set; }
        public bool? HasOvernightInformation { get; set; }
        public int? OvernightOption { get; set; }
        public bool? CancellationPolicy { get; set; }
        public bool? Requirements { get; set; }
        public bool? IsExpectationMandatory { get; set; }
        public string Expectations { get; set; }
        public string infoText { get; set; }
        /// <summary>
        /// Named in full because the file imports only the React namespace, not its Enums
        /// sub-namespace.
        /// </summary>
        public Veldabex.Web.ViewModel.DTO.React.Enums.CircleType CircleType { get; set; }
        public bool isBlocked { get; set; }
    }
}
