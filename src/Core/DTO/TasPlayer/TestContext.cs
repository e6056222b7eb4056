/*
 * Defines the data shapes passed to and from the test player. TestContext describes a running
 * test: its position, timing, navigation flags, progress and a tree of subject groups, topics and
 * questions. The result classes describe the outcome, and the question class describes one session
 * question with its parts and attachments. Every class is a plain holder with no logic.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Core.DTO.TasPlayer
{
    public class TestContext
    {
        public Guid testid { get; set; }
        public int testtype { get; set; }
        /// <summary>
        /// Nullable, so a context can describe a test that has no session id yet.
        /// </summary>
        public Guid? testsessionid { get; set; }
        public string title { get; set; }
        public string starttext { get; set; }

        public int state { get; set; }
        /// <summary>
        /// The current position is stored both as indices into subjectgroups and their topics and
        /// as questionid and questionindex, so code that changes one should update the others to
        /// match.
        /// </summary>
        public int subjectgroupindex { get; set; }
        public int topicindex { get; set; }
        public Guid questionid { get; set; }
        public int questionindex { get; set; }
        public int questioncount { get; set; }
        /// <summary>
        /// Neither value is computed here, and both are nullable, so they may be left null.
        /// </summary>
        public int? timeremainingseconds { get; set; }
        public int? timelimitseconds { get; set; }
        public TestNavigationContext testnavigationdata { get; set; }
        /// <summary>
        /// Top of the tree: each subject group holds topics, and each topic holds questions.
        /// </summary>
        public List<SubjectGroupContext> subjectgroups { get; set; }
        public string questionName { get; set; }
        public bool isGroupTest { get; set; }
        public bool showProgressChart { get; set; }
        public bool showProgressText { get; set; }
        public bool isInExerciseMode { get; set; }
        public bool showSolution { get; set; }
        public bool pauseIsSkipable { get; set; }
        public TestProgressContext progressdata { get; set; }
        public string finishTestAreaAccessibilityText { get; set; }
        public int? playerId { get; set; }
    }

    /// <summary>
    /// Every counter is a nullable int, so a missing value stays distinct from 0. Percentages are
    /// held as whole numbers.
    /// </summary>
    public class TestProgressContext
    {
        public int? maximumAnswerAttempts { get; set; }
        public int? attempts { get; set; }
        public int? correctCount { get; set; }
        public int? wrongCount { get; set; }
        public int? answeredCount { get; set; }
        public int? questionCount { get; set; }
        public int? percentageCorrect { get; set; }
        public int? percentageWrong { get; set; }
    }
    /// <summary>
    /// Flags that choose which navigation controls to show, with captions only for the start and
    /// finish controls.
    /// </summary>
    public class TestNavigationContext
    {
        public bool showcorrectionview { get; set; }
        public bool showtopicselection { get; set; }
        public bool showstart { get; set; }
        public string startcaption { get; set; }
        public bool shownext { get; set; }
        public bool showprev { get; set; }
        public bool showfinish { get; set; }
        public string finishcaption { get; set; }
    }

    public class SubjectGroupContext
    {
        /// <summary>
        /// Nullable here, while TopicContext and QuestionContext ids are not.
        /// </summary>
        public Guid? id { get; set; }
        public string name { get; set; }
        public List<TopicContext> topics { get; set; }
    }
    public class TopicContext
    {
        public Guid id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// A stored count that is separate from the questions list, so nothing makes it equal
        /// questions.Count.
        /// </summary>
        public int questioncount { get; set; }
        public bool isPaused { get; set; }
        public List<QuestionContext> questions { get; set; }
    }

    public class QuestionContext
    {
        public Guid id { get; set; }
        public int index { get; set; }
        public string name { get; set; }
        public string note { get; set; }
        public bool favorite { get; set; }
        /// <summary>
        /// Answered and answeredcorrectly are separate flags, so a question can be answered but not
        /// correct.
        /// </summary>
        public bool answered { get; set; }
        public bool answeredcorrectly { get; set; }
    }

    /// <summary>
    /// Carries both custom result text and a StandardResultContext, with standard as a flag between
    /// them. Nothing here forces only one of them to be filled.
    /// </summary>
    public class TestResultContext
    {
        public bool standard { get; set; }
        public string customresult { get; set; }
        public string customresultSubtitle { get; set; }
        public bool passed { get; set; }
        public StandardResultContext standardresult { get; set; }

        /// <summary>
        /// A public field, unlike the other members, which are properties.
        /// </summary>
        public TestSessionMode testSessionMode;
    }

    /// <summary>
    /// Points, duration, dates and the grade are all held as strings, not as numbers or DateTime.
    /// </summary>
    public class StandardResultContext
    {
        public string title1 { get; set; }
        public string title2 { get; set; }
        public string resultmessage { get; set; }
        public string pointsmessage { get; set; }
        public string questionsmessage { get; set; }
        public string testSessionGrade { get; set; }
        public string username { get; set; }
        public string duration { get; set; }
        public string date { get; set; }
        public string recertificationdate { get; set; }
        public bool showWrongQuestions { get; set; }
        /// <summary>
        /// Point results nest per group, and each group holds its topic results. Wrong questions
        /// are given as title and URL links.
        /// </summary>
        public List<GroupResultContext> pointresults { get; set; }
        public List<LinkContext> wrongquestions { get; set; }
    }

    public class TopicResultContext
    {
        public string title { get; set; }
        public string points { get; set; }
    }
    /// <summary>
    /// One group's title and points string, with its per-topic breakdown.
    /// </summary>
    public class GroupResultContext
    {
        public string title { get; set; }
        public string points { get; set; }
        public List<TopicResultContext> topicresults { get; set; }
    }

    /// <summary>
    /// Four optional links for print preview, print, learning path and result view, along with the
    /// labels for next, previous, more and close.
    /// </summary>
    public class NavigationButtonsData
    {
        public LinkContext printPreviewData { get; set; }
        public LinkContext printData { get; set; }
        public LinkContext learningPathData { get; set; }
        public LinkContext resultViewData { get; set; }

        public string labelNext { get; set; }
        public string labelPrevious { get; set; }
        public string labelMore { get; set; }
        public string labelClose { get; set; }
    }

    /// <summary>
    /// A title and URL pair, reused for result links and navigation buttons and extended by
    /// InPlaceLinkContext.
    /// </summary>
    public class LinkContext
    {
        public string title { get; set; }
        public string url { get; set; }
    }
    public class TestSessionQuestionContext
    {
        public Guid id { get; set; }
        public string name { get; set; }
        public string text { get; set; }
        public int type { get; set; }
        public string notes { get; set; }
        /// <summary>
        /// Nullable, so null is distinct from answered wrongly.
        /// </summary>
        public bool? isCorrectlyAnswered { get; set; }
        public string feedbackText { get; set; }
        public string feedbackColor { get; set; }
        public int? availableAttempts { get; set; }
        public bool showSolution { get; set; }
        public string solutionText { get; set; }
        public string keyWords { get; set; }
        /// <summary>
        /// Items are dynamic, so their members are resolved at runtime and are not checked by the
        /// compiler.
        /// </summary>
        public List<dynamic> questionparts { get; set; }
        public bool marked { get; set; }
        public List<InPlaceLinkContext> attachmentLinks { get; set; }
    }
    /// <summary>
    /// Adds one inplace flag to a link.
    /// </summary>
    public class InPlaceLinkContext : LinkContext
    {
        public bool inplace { get; set; }
    }
}
