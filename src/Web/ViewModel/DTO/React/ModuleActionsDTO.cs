/*
 * Holds module page data: action texts and visibility flags, descriptions and details made of
 * StandardInfo blocks, and groupings of course cards under a group name. It also has a flat entry
 * type for module items, with group placement, sort order and an availability window.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ModuleActions
    {
        public string certificateText { get; set; }
        public string dateAndPlaceText { get; set; }
        public string educationTimeText { get; set; }
        public bool isEducationTimeVisible { get; set; }
        public bool isCertificateVisible { get; set; }
        public string chatText { get; set; }
        public string chatUrl { get; set; }
        public string costsText { get; set; }
        public bool isEduCatalog { get; set; }

    }

    public class ModuleDescription
    {
        /// <summary>
        /// Pairs the action panel with a single title/content block.
        /// </summary>
        public ModuleActions moduleActions { get; set; }
        public StandardInfo standardInfo { get; set; }
    }

    

    public class ItemDetails
    {
        public StandardInfo standardInfo { get; set; }
    }

    

    public class ModuleDetailsMultiStandardInfo
    {
        public List<StandardInfo> standardInfos { get; set; }
    }

    public class ModuleGrouping
    {
        public string GroupName { get; set; }

        public List<CourseCardSmallData> Items { get; set; }
    }

    public class ModuleItemsGroupedEntry
    {
        #region properties
        public string GroupText { get; set; }
        /// <summary>
        /// GroupPosition places the group and SortOrder places the item within it; GroupId is
        /// nullable, so an entry may belong to no group.
        /// </summary>
        public int GroupPosition { get; set; }
        public Guid? GroupId { get; set; }
        public Guid ItemId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Guid? ImageFileId { get; set; }
        public Veldabex.Core.Enums.ItemType ItemType { get; set; }
        /// <summary>
        /// Both bounds are nullable, so either end of the availability window may be left open.
        /// </summary>
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableTo { get; set; }
        public int SortOrder { get; set; }
        public int EducationTime { get; set; }
        public bool IsBlocked { get; set; }
        public bool IsStatusVisible { get; set; }
        #endregion
    }
}
