/*
 * Describes one item in a topic area list: ids and texts, navigation and execution links,
 * participation, education time, costs and dates texts with tooltips, a button, start parameters
 * and several flags.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class TopicAreaInfoListItems
    {
        public string itemId { get; set; }
        public string title { get; set; }
        public string imageSource { get; set; }
        public string description { get; set; }
        public string descriptionTooltip { get; set; }
        public string navigationUrl { get; set; }
        public string executionUrl { get; set; }
        public string participationText { get; set; }
        public string participationTooltip { get; set; }
        public string educationTimeText { get; set; }
        public string educationTimeTooltip { get; set; }
        public string educationTimePictogramTooltip { get; set; }
        public string costsText { get; set; }
        public string costsTooltip { get; set; }
        public string datesAndPlacesText { get; set; }
        public string datesAndPlacesTooltip { get; set; }
        /// <summary>
        /// The backing field starts at true, so showButton reads true on a new instance unless a
        /// caller sets it to false; every other plain bool here starts false.
        /// </summary>
        private bool _showButton = true;
        public bool showButton
        {
            get
            {
                return _showButton;
            }
            set
            {
                _showButton = value;
            }
        }
        public string buttonText { get; set; }
        public string buttonTooltip { get; set; }
        public bool isActionTypeStartOpen { get; set; }
        public bool isBlocked { get; set; }
        public string[] startParameters { get; set; }
        /// <summary>
        /// These three flags are nullable, so an unset value stays null and can be told apart from
        /// an explicit false.
        /// </summary>
        public bool? isBookable { get; set; }
        public bool? isModuleExtendedCurriculum { get; set; }
        public bool? isPermissionRequired { get; set; }
        public bool isCurriculumRoom { get; set; }
        public bool isStatusVisible { get; set; }

        public Veldabex.Core.Enums.ItemType itemType { get; set; }
        public Veldabex.Core.Enums.LinkedObjectType linkedObjectType { get; set; }
    }
}
