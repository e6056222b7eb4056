/*
 * Describes the data for an item's information tabs: a tab title and tooltip, a prerequisites
 * section with a visibility flag, standard info blocks, test result display switches and learning
 * recommendations grouped by title. ItemInfoTabData is the root, and each nested class holds a
 * single section, down to PrerequisitiesItem and LearningRecommendationItem as the leaves.
 */
using Veldabex.Web.ViewModel.DTO.React.Enums;
using Veldabex.Core.Enums;


namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ItemInfoTabData
    {
        public string tabTitle { get; set; }
        public string tabTooltip { get; set; }
        /// <summary>
        /// Set separately from prerequisitiesData, so the data may be filled while this flag is
        /// false, or the other way round.
        /// </summary>
        public bool isPrerequisitiesTabVisible { get; set; }

        public PrerequisitiesData prerequisitiesData { get; set; }
        public ExtendedStandardInfos tabInfos { get; set; }

        public TestResultsTabData testResultsTabData { get; set; }

        public LearningRecommendationTabData learningRecommendationTabData { get; set; }

    }

    public class PrerequisitiesData
    {
        public string headlineTitle { get; set; }
        public System.Collections.Generic.List<PrerequisitiesItem> items { get; set; }
    }

    public class LearningRecommendationTabData
    {
        public string description { get; set; }
        public System.Collections.Generic.List<LearningRecommendationData> learningRecommendationData { get; set; }
    }

    public class LearningRecommendationData
    {
        public string title { get; set; }
        /// <summary>
        /// Each group pairs a title with its own list of links, and each link records whether it
        /// was visited.
        /// </summary>
        public System.Collections.Generic.List<LearningRecommendationItem> learningRecommendationItems { get; set; }
    }

    public class LearningRecommendationItem
    {
        public string name { get; set; }
        public string link { get; set; }
        public bool isVisited { get; set; }
    }

    public class TestResultsTabData
    {
        public bool displayTestResults { get; set; }
        public bool displayDropdown { get; set; }
        public bool showCorrectionView { get; set; }
        public bool showPrintTestResults { get; set; }
        public bool showPrintTestDetailedResults { get; set; }
        /// <summary>
        /// Held as a string, not a Guid.
        /// </summary>
        public string userId { get; set; }
    }

    public class PrerequisitiesItem
    {
        public string title { get; set; }
        public StatusLevel statusLevel { get; set; }
        public string statusText { get; set; }
        public ItemType itemType { get; set; }
        public bool isStatusVisible { get; set; }
    }
}
