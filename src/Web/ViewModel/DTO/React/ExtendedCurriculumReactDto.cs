/*
 * Describes the booking dialog for an extended curriculum: dialog and tooltip texts, overnight
 * options, alternate-manager selection data and per-title training event lists.
 * ExtendedCurriculumDialogData is the root and holds one ExtendedCurriculumAlternateManagerData, a
 * list of ExtendedCurriculumOvernightOptions and a list of training-title entries. Each training
 * event is described by ExtendedCurriculumTrainingEventReactData. Every member is an auto-property
 * with no checks, so each list stays null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using Veldabex.Web.ViewModel.DTO.React.Enums;
using Veldabex.Web.ViewModel.Interfaces;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ExtendedCurriculumAlternateManagerData
    {
        /// <summary>
        /// Filled independently of displayDropdown; nothing here ties that flag to whether this
        /// list has entries.
        /// </summary>
        public List<AutoCompleteEntry> alternateManagerList { get; set; }
        public string tabText { get; set; }
        public string textDialogConfirmation { get; set; }
        public string textDialogAlternateManager { get; set; }
        public bool displayDropdown { get; set; }
    }

    public class ExtendedCurriculumDialogData
    {
        public string dialogTitle { get; set; }
        public string tooltipDatesAndPlacesText { get; set; }
        public string tooltipLocationText { get; set; }
        public string tooltipEducationTimeText { get; set; }
        public string tooltipInformationText { get; set; }
        public string textPrevious { get; set; }
        public string textNext { get; set; }
        public string textBook { get; set; }
        public string textNoTrainingEventsAvailable { get; set; }
        public string textFirstTrainingTitleNoTrainingEventsAvailable { get; set; }
        public string textExpectations { get; set; }
        public string textBookedByAdminExpectations { get; set; }

        public string textCancellationPolicy { get; set; }

        public string textRequirements { get; set; }
        public string checkBoxCancellationPolicy { get; set; }
        public string checkBoxRequirements { get; set; }

        public string textOvernightOptions { get; set; }

        public List<ExtendedCurriculumOvernightOptions> overnightOptions { get; set; }

        public ExtendedCurriculumAlternateManagerData AlternateManagerData { get; set; }

        public List<ExtendedCurriculumTrainingTitlesWithEventsData> trainingTitlesExtendedCurriculumData { get; set; }
    }

    public class ExtendedCurriculumOvernightOptions
    {
        /// <summary>
        /// Numeric key paired with its display value for one overnight choice.
        /// </summary>
        public int id { get; set; }
        public string value { get; set; }
    }

    public class ExtendedCurriculumTrainingEventReactData
    {
        public Guid id { get; set; }
        public string title { get; set; }
        public string datesAndPlacesText { get; set; }
        public string locationText { get; set; }
        public string educationTimeText { get; set; }
        public string infoText { get; set; }
        public bool disabled { get; set; }
        public CircleType circleType { get; set; }
        public DateTime? startDate { get; set; }
        public DateTime? endDate { get; set; }
        /// <summary>
        /// These four flags are nullable, so an unset answer stays null and can be told apart from
        /// an explicit false; isBooked below is a plain bool and defaults to false instead.
        /// </summary>
        public bool? isExpectationMandatory { get; set; }
        public bool? isAccommodationRequested { get; set; }
        public bool? cancellationPolicy { get; set; }
        public bool? requirements { get; set; }
        public bool isBooked  { get; set; }

        public string expectations { get; set; }
    }
}
