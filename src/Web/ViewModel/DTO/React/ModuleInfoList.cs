/*
 * Holds module item lists. ModuleInfoList wraps the display entries, and ModuleItemsListEntry is a
 * raw item row with group placement, sort order and an availability window. ModuleInfoListItemData
 * is the entry as displayed, with preformatted texts and tooltips, a start button target and
 * parameters, and blocking and certificate state. Neither class converts to the other.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ModuleInfoList
    {
        public List<ModuleInfoListItemData> Items { get; set; }
    }

    #region ModuleItems

    public class ModuleItemsListEntry
    {
        #region properties
        public string GroupText { get; set; }
        public int GroupPosition { get; set; }
        public Guid? GroupId { get; set; }
        public Guid ItemId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Guid? ImageFileId { get; set; }
        public Veldabex.Core.Enums.ItemType ItemType { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableTo { get; set; }
        public int SortOrder { get; set; }
        public int EducationTime { get; set; }
        public bool IsBlocked { get; set; }
        /// <summary>
        /// Mirrors ModuleItemsGroupedEntry field for field, but this property is spelled
        /// isStatusVisible, so mapping code must use each class's own spelling.
        /// </summary>
        public bool isStatusVisible { get; set; }
        #endregion
    }

    public class ModuleInfoListItemData
    {
        public string itemId { get; set; }
        public string title { get; set; }
        public string imageSource { get; set; }
        public string description { get; set; }
        public string descriptionTooltip { get; set; }
        public string timeRestrictionText { get; set; }
        public string educationTimeText { get; set; }
        public string learningDurationText { get; set; }

        public string timeRestrictionTooltip { get; set; }
        public string educationTimeTooltip { get; set; }
        public string learningDurationTooltip { get; set; }
        public string learningDurationPictogramTooltip { get; set; }
        public string educationTimePictogramTooltip { get; set; }
        public string startButtonText { get; set; }
        public string startButtonLink { get; set; }
        /// <summary>
        /// An array rather than a single value, so several start arguments can be passed; it is
        /// null until assigned.
        /// </summary>
        public string[] startParameters { get; set; }
        public bool isBlocked { get; set; }
        public string blockedTooltip { get; set; }
        public string link { get; set; }
        public string certificateUrl { get; set; }
        public bool disableCertificate { get; set; }
        public string certificateTooltip { get; set; }
        public bool isModuleBookable { get; set; }
        /// <summary>
        /// One flag covers three situations, so this value alone cannot tell them apart.
        /// </summary>
        public bool isModuleRequestedDeniedOrMaximumReached { get; set; }
        public bool isStatusVisible { get; set; }

        public Veldabex.Core.Enums.ItemType itemType { get; set; }
        public Veldabex.Core.Enums.LinkedObjectType linkedObjectType { get; set; }
    }

    #endregion
}
