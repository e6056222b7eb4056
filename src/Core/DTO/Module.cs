/*
 * Holds a module's settings: an availability window chosen by a time restriction type, given
 * either as week offsets or as fixed dates, scoring and sort options, descriptive texts, a
 * notification schedule in weeks, a view mode and a learning path background.
 */
using System;

using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class Module
    {
        public Guid Id { get; set; }
        public Guid MandatorId { get; set; }
        /// <remarks>
        /// see also class <see cref="Veldabex.Core.Enums.ModuleTimeRestrictionType"/>
        /// </remarks>
        public ModuleTimeRestrictionType TimeRestrictionType { get; set; }
        /// <summary>
        /// Week offsets and fixed dates are stored side by side; this class does not enforce that
        /// only one of the two sets is filled.
        /// </summary>
        public int? AvailableFromWeeks { get; set; }
        public int? AvailableToWeeks { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableTo { get; set; }
        public int? ScoringMode { get; set; }
        public int SortOrder { get; set; }
        public bool AddItemScoreToModuleScore { get; set; }
        public string Participants { get; set; }
        public string CourseUnits { get; set; }
        public string Trainers { get; set; }
        public bool IsCurriculum { get; set; }
        public string Target { get; set; }
        public bool ShowInAppointments { get; set; }
        public bool NotificationEnabled { get; set; }
        /// <summary>
        /// All notification timings are counted in weeks and nullable, so an unset value stays
        /// distinct from zero.
        /// </summary>
        public int? NotificationStartWeeks { get; set; }
        public int? NotificationEndWeeks { get; set; }
        public int? RepeatNotificationInWeeks { get; set; }
        public bool AvailabilityNotificationEnabled { get; set; }
        public bool CountAllTrainingTitlesForStatus { get; set; }
        public int Version { get; set; }
        /// <remarks>
        /// see also class <see cref="Veldabex.Core.Enums.ModuleViewMode"/>
        /// </remarks>
        public ModuleViewMode ViewMode { get; set; }
        public LearningPathBackgroundType LearningPathBackgroundType { get; set; }
        public Guid? ChatId { get; set; }
    }
}
