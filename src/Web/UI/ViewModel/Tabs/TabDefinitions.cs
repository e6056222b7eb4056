/*
 * Defines the tabs on a learner item info page. Each constructor sets a resource key as Caption
 * and an application-relative .ascx user control path as Control, and sometimes adds Parameters
 * and a TabName. Most tab classes carry their own static Visible delegate, which setup code must
 * assign before it is read, otherwise the getter throws. Because it is static, one assignment
 * serves every instance of that class. The CheckVisibility helpers combine data checks with that
 * delegate, and the nested Properties classes hold the values a tab's control shows.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core.DTO;
using Veldabex.Core.Properties;
using Veldabex.Web.UI.ViewModel.DTO;
using Veldabex.Web.UI.ViewModel.ListEntries;

namespace Veldabex.Web.UI.ViewModel.Tabs
{
    /// <summary>
    /// TabName is not set here, so it stays Unknown, the enum's zero value.
    /// </summary>
    public class EducationTimeItemInfoTab : ItemInfoTab
    {
        public EducationTimeItemInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.LearningTime";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemEducationTime.ascx";
        }

        /// <summary>
        /// True only when info is non-null, RawEducationTime is above zero, the precondition flag
        /// is set and the delegate agrees. For example, a RawEducationTime of 0 returns false
        /// before Visible is read, so an unassigned delegate throws only when every data check
        /// passes.
        /// </summary>
        public static Boolean CheckVisibility(EducationTimeInfo info)
        {
            if (info != null)
            {
                if (info.RawEducationTime != null)
                {
                    if (info.RawEducationTime > 0 && info.HasEducationTimePrecondition)
                    {
                        return EducationTimeItemInfoTab.Visible.Invoke();
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// This field belongs to this class alone, so assigning another tab's Visible does not
        /// affect it.
        /// </summary>
        private static Func<Boolean> _checkCondition = null;
        /// <summary>
        /// Assigning null puts the getter back into throwing.
        /// </summary>
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }

        public class Properties
        {
            private const string DEFAULTEDUCATIONTIMELABEL = "LearnerDesktop.Stats.History.EducationTimeFormat";
            private const string NOEDUCATIONTIMELABEL = "LearnerDesktop.Stats.History.EducationTimeFormat.NotPossible";

            /// <summary>
            /// Creating the three values through the setters comes first, because the label
            /// assignments read them back through the getters.
            /// </summary>
            public Properties()
            {
                this.AvailableEducationTime = new IntPropertyValue();
                this.PeriodicallyEducationTime = new BoolPropertyValue();
                this.AdditionalETForEachTraining = new BoolPropertyValue();

                // This reads AvailableEducationTime through its getter, which may first switch the
                // label to the no-time key if the fresh value has none. This line then overwrites
                // that label, so after construction the default key is in place.
                this.AvailableEducationTime.Label = new PropertyValue<int?, int>.Resources(DEFAULTEDUCATIONTIMELABEL);
                this.PeriodicallyEducationTime.Label = new PropertyValue<bool?, bool>.Resources("");
            }

            private IntPropertyValue _educationTime;
            /// <summary>
            /// Each read while HasValue is false replaces Label with the no-time key. Nothing
            /// restores the default key once a value is set, so Label keeps whichever key was
            /// assigned last.
            /// </summary>
            public IntPropertyValue AvailableEducationTime
            {
                get
                {
                    if (this._educationTime.HasValue == false)
                    {
                        this._educationTime.Label = new PropertyValue<int?, int>.Resources(NOEDUCATIONTIMELABEL);
                    }

                    return this._educationTime;
                }
                set { this._educationTime = value; }
            }

            public BoolPropertyValue PeriodicallyEducationTime { get; set; }

            public int? ReQualificationType { get; set; }
            public int? ReQualificationMonths { get; set; }

            public DateTime? ReadyForEducationTime { get; set; }

            public DateTime? LastScoreDate { get; set; }

            public int? Version { get; set; }

            public Boolean HasOnlyModuleScoring { get; set; }

            /// <summary>
            /// Unlike the other two property values, this one gets no label in the constructor.
            /// </summary>
            public BoolPropertyValue AdditionalETForEachTraining { get; set; }
        }
    }

    /// <summary>
    /// Has no CheckVisibility helper, so callers read Visible directly.
    /// </summary>
    public class EduOfferModulesInfoTab : ItemInfoTab
    {
        public EduOfferModulesInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Modules";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\EduOfferModules.ascx";
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for EduOfferModulesInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Base of every tab. Caption, Control, Parameters and the two tab names have protected
    /// setters, so only subclasses fill them.
    /// </summary>
    public abstract class ItemInfoTab
    {
        protected ItemInfoTab()
        {
            // Parameters is created for every tab, so subclass constructors can Add without a null
            // check. Adding the same key twice throws, because it is a Dictionary.
            this.Parameters = new Dictionary<String, object>();
        }

        public String Caption { get; protected set; }

        public String Control { get; protected set; }

        public Dictionary<String, object> Parameters { get; protected set; }

        public TabNames TabName { get; protected set; }

        /// <summary>
        /// No tab here sets this, so it reads as AssignedCourses (0), not Unknown (-1), since an
        /// enum field starts at zero.
        /// </summary>
        public CurriculumTabNames CurriculumTabName { get; protected set; }

        public enum CurriculumTabNames
        {
            Unknown = -1,
            AssignedCourses = 0,
            BookedCourses = 1,
            Certification = 2,
            EducationTime = 3,
            FavoriteItems = 4,
        }

        public enum TabNames
        {
            Unknown = 0,
            TestResultsInfoTab = 1,
            ThemeLearningStatusTab = 2,
            TestLearningRecommendations = 3,
            PrerequisitesTab = 4,
        }
    }

    /// <summary>
    /// One of the tabs that sets TabName, here to PrerequisitesTab.
    /// </summary>
    public class ItemPrerequisitesTab : ItemInfoTab
    {
        public ItemPrerequisitesTab()
        {
            this.Caption = "LearnerDesktop.Prerequisites";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemPrerequisites.ascx";
            this.TabName = TabNames.PrerequisitesTab;
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Has no Visible delegate.
    /// </summary>
    public class ItemRatingCategoriesTab : ItemInfoTab
    {
        public ItemRatingCategoriesTab()
        {
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\RatingsTab.ascx";
            this.Caption = "LearnerDesktop.RatingControl.Ratings";
        }

        public class Properties
        {
            public Properties()
            {
                // The overview list starts empty rather than null.
                this.ItemRatingCategoryOverviews = new List<ItemRatingCategoryOverview>();
            }

            public List<ItemRatingCategoryOverview> ItemRatingCategoryOverviews { get; set; }
        }
    }

    /// <summary>
    /// TabName is set to TestLearningRecommendations.
    /// </summary>
    public class LearningRecommendationInfoTab : ItemInfoTab
    {
        public LearningRecommendationInfoTab()
        {
            this.Caption = "LearnerDesktop.Content.TestLearningPath.Title";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\LearningRecommendationsTab.ascx";
            this.TabName = TabNames.TestLearningRecommendations;
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for LearningRecommendationInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Shows an item's dependencies. Visibility goes only through its own static delegate.
    /// </summary>
    public class ModuleItemsDependencyInfoTab : ItemInfoTab
    {
        public ModuleItemsDependencyInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Dependencies";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemDependencies.ascx";
        }


        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Shows an item's module items. It has its own delegate, separate from the dependencies tab.
    /// </summary>
    public class ModuleItemsInfoTab : ItemInfoTab
    {
        public ModuleItemsInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.ModuleItems";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ModuleItems.ascx";
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Shows an item's participants and has its own Visible delegate.
    /// </summary>
    public class ParticipantsInfoTab : ItemInfoTab
    {
        public ParticipantsInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Participants";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemParticipants.ascx";
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for ItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Like ItemRatingCategoriesTab it has no Visible delegate. Its Properties carry per-category
    /// rating rows instead of overviews.
    /// </summary>
    public class ItemCategoryRatingsTab : ItemInfoTab
    {
        public ItemCategoryRatingsTab()
        {
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemCategoryRatings.ascx";
            this.Caption = "LearnerDesktop.Rating.InfoPage.Tabs.Categories";
        }

        public class Properties
        {
            public Properties()
            {
                // Starts as an empty list, so a tab without ratings renders no rows rather than
                // failing on null.
                this.ItemCategoryRatings = new List<UserItemCategoryRatingListEntry>();
            }

            public List<UserItemCategoryRatingListEntry> ItemCategoryRatings { get; set; }
        }
    }

    /// <summary>
    /// TabName is set to TestResultsInfoTab.
    /// </summary>
    public class TestResultsInfoTab : ItemInfoTab
    {
        public TestResultsInfoTab()
        {
            this.Caption = "LearnerDesktop.Content.TestResults.Title";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TestResultsTab.ascx";
            this.TabName = TabNames.TestResultsInfoTab;
        }

        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control TestResults for TestResultsInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }
    }

    /// <summary>
    /// Its control lies outside the Rebrush tab folder. Its "mode" parameter is "Current" and it
    /// has no Visible delegate.
    /// </summary>
    public class ThemeLearningStatusTab : ItemInfoTab
    {
        public ThemeLearningStatusTab()
        {
            this.Caption = "LearnerDesktop.Content.ThemeResults.Headline";
            this.Control = "~\\LearnerDesktop\\Stats\\LearningProgramResults.ascx";
            this.Parameters.Add("mode", "Current");
            this.TabName = TabNames.ThemeLearningStatusTab;
        }
    }

    /// <summary>
    /// Shares its caption key with TopicAreaInfoTab and differs only in the control it loads.
    /// </summary>
    public class TopicAreaEduOffersTab : ItemInfoTab
    {
        public TopicAreaEduOffersTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Contents";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TopicAreaEduOffers.ascx";
        }
    }

    public class TopicAreaInfoTab : ItemInfoTab
    {
        public TopicAreaInfoTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.Contents";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TopicAreaItems.ascx";
        }
    }

    /// <summary>
    /// Needs its Visible delegate assigned before use.
    /// </summary>
    public class TrainingMaterialsTab : ItemInfoTab
    {
        public TrainingMaterialsTab()
        {
            this.Caption = "LearnerDesktop.Item.InfoPage.Tabs.Caption.TrainingMaterials";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\TrainingMaterials.ascx";
        }

        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for TrainingMaterialsTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }

        public class Properties
        {
            public Properties()
            {
                // Both values start as empty property objects rather than null.
                this.Title = new StringPropertyValue();
                this.FileId = new StringPropertyValue();
            }

            public StringPropertyValue Title { get; set; }
            public StringPropertyValue FileId { get; set; }
        }
    }

    /// <summary>
    /// Reuses the "mode" parameter with the value "tutors".
    /// </summary>
    public class TutorItemInfoTab : ItemInfoTab
    {
        public TutorItemInfoTab()
        {
            this.Caption = "LearnerDesktop.Navigation.LinkTutors.Title";
            this.Control = "~\\LearnerDesktop\\Rebrush\\Tabs\\ItemTutors.ascx";
            this.Parameters.Add("mode", "tutors");
        }
        /// <summary>
        /// The &amp;&amp; stops at a false hasTutors, so Visible is not read and an unassigned
        /// delegate cannot throw in that case.
        /// </summary>
        public static Boolean CheckVisibility(bool hasTutors)
        {
            return hasTutors && TutorItemInfoTab.Visible.Invoke();
        }
        private static Func<Boolean> _checkCondition = null;
        public static Func<Boolean> Visible
        {
            get
            {
                if (_checkCondition != null)
                {
                    return _checkCondition;
                }

                throw new Exception("Control Dependencies for TutorItemInfoTab not initialized!");
            }
            set
            {
                _checkCondition = value;
            }
        }

        public class Properties
        {
            public Properties()
            {

                this.Title = new StringPropertyValue();
                this.FirstName = new StringPropertyValue();
                this.LastName = new StringPropertyValue();
                this.Email = new StringPropertyValue();
                this.IsOnline = new BoolPropertyValue();
                // IsOnline is labeled with the offline key by default.
                this.IsOnline.Label = new PropertyValue<Boolean?, Boolean>.Resources("LearnerDesktop.Communication.Users.Offline");

                this.UserId = new IntPropertyValue();
            }

            public StringPropertyValue Title { get; set; }
            public StringPropertyValue FirstName { get; set; }
            public StringPropertyValue LastName { get; set; }

            /// <summary>
            /// A new object is built on every read, so calling SetValue on it does not change
            /// Title, FirstName or LastName. The three parts are always joined with single spaces,
            /// so an empty part still leaves its separator, as when an empty Title gives a leading
            /// space.
            /// </summary>
            public StringPropertyValue FullName
            {
                get
                {
                    var result = this.Title.Value + " " + this.FirstName.Value + " " + this.LastName.Value;
                    var sv = new StringPropertyValue();
                    sv.SetValue(result);
                    return sv;
                }
            }

            public StringPropertyValue Email { get; set; }
            public BoolPropertyValue IsOnline { get; set; }
            public IntPropertyValue UserId { get; set; }
        }
    }
}
