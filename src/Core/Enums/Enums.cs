/*
 * Defines the shared enumerations of the core layer: item and linked object kinds, progress and
 * status values, and mail, password, notification and assignment codes. Many carry explicit,
 * non-contiguous numbers. Four are marked Flags, so their members combine bitwise. Because these
 * are named integers, a stored or transmitted value only keeps its meaning while each member keeps
 * its number.
 */
using System;

namespace Veldabex.Core.Enums
{
    public enum Gender
    {
        none = 0,
        female = 1,
        male = 2,
        other = 3
    }

    [Serializable]
    public enum ItemType
    {
        /// <summary>
        /// EduOffer and Module sit at 1000 and 1001, apart from the small content kinds. The same
        /// numbers reappear in LinkedObjectType, where shared kinds such as Test 0, Forum 4 and
        /// Video 9 also match.
        /// </summary>
        EduOffer = 1000,
        Module = 1001,
        /// <summary>
        /// Members are not declared in numeric order: Test is 0, so default(ItemType) is Test, not
        /// Unknown.
        /// </summary>
        Test = 0,
        Theme = 1,
        Training = 2,
        TrainingTitle = 8,
        Poll = 3,
        Forum = 4,
        DataExchangeArea = 5,
        Document = 6,
        Link = 7,
        Video = 9,
        Feedback = 15,
        UnknownScorable = 50,
        /// <summary>
        /// All is 100, UnknownScorable is 50 and Unknown is -1, so none of them collides with the
        /// numbers of the concrete item kinds.
        /// </summary>
        All = 100,
        Unknown = -1
    }

    [Serializable]
    public enum ItemsSorting
    {
        CreatedAsc = 0,
        CreatedDesc = 1,
        AlphabeticalAsc = 2,
        AlphabeticalDesc = 3
    }

    public enum LearningPathBackgroundType
    {
        None = 0,
        LearningPathFirstOption = 1,
        LearningPathSecondOption = 2
    }

    public enum LinkTargetType
    {
        None = 0,
        Blank = 1,
        Self = 2,
        Parent = 3,
        Top = 4,
        FrameName = 5
    }

    public enum LinkedObjectType
    {
        /// <summary>
        /// LinkedObjectType adds kinds that ItemType lacks, namely Appointment 10, Announcement 12,
        /// News 13, Library 20 and TopicArea 99. Because None is -1, default(LinkedObjectType) is
        /// Test.
        /// </summary>
        None = -1,
        Announcement = 12,
        Appointment = 10,
        DataExchange = 5,
        Document = 6,
        EduOffer = 1000,
        Feedback = 15,
        Forum = 4,
        Library = 20,
        Link = 7,
        Module = 1001,
        News = 13,
        Test = 0,
        Theme = 1,
        TopicArea = 99,
        Training = 2,
        TrainingTitle = 8,
        Poll = 3,
        Video = 9
    }

    public enum MailRecipientType
    {
        None = 0,
        To = 1,
        CC = 2,
        BCC = 3
    }

    public enum MailTemplateVariantType
    {
        Content = 0,
        OrganisationUnit = 1
    }

    public enum ManagerReCertNotificationRecipient
    {
        OrgUnitManagerOnly = 0,
        TargetGroupManagerOnly = 1,
        BothOrgUnitAndTargetGroupManagers = 2
    }

    [Serializable]
    public enum MandatorySelection
    {
        Voluntary = 0,
        PartialMandatory = 1,
        Mandatory = 2
    }

    [Serializable]
    public enum ModuleTimeRestrictionType
    {
        None = 0,
        Static = 1,
        Relative = 2
    }

    public enum ModuleViewMode
    {
        Default = 0,
        Grouping = 1,
        LearningPath = 2
    }

    public enum NewsComponentType
    {
        SingleContentBlock = 0,
        NewsTile = 1
    }

    public enum NotAuthorizedReason
    {
        NotAuthorized = 0,
        ContentNoAccess = 1,
        LinkerNoAccess = 2,
        VideoNoAccess = 3,
        OwinAuthenticationError = 4,
        CodeFlowAuthenticationError = 5,
        DivibibSso = 6,
        SsoUserNotAuthenticated = 7,
        SsoUserNotExists = 8,
        SsoIpRestricted = 9
    }

    [Serializable]
    public enum OrgUnitNodeType
    {
        root = 1,
        /// <summary>
        /// Node types use 1, 10 and 100, so no member is 0 and default(OrgUnitNodeType) matches no
        /// named member.
        /// </summary>
        normal = 10,
        unassigned = 100
    }

    [Serializable]
    [Flags]
    public enum OrganisationUnitPosition
    {
        /// <summary>
        /// Employee is 0 in a Flags enum, so it is the empty combination and HasFlag(Employee) is
        /// true for any value. Manager | Delegate gives 3, which has no name of its own.
        /// </summary>
        Employee = 0,
        Manager = 1,
        Delegate = 2
    }

    public enum PasswordCheck
    {
        PASSWORD_ACCEPTED = 0,
        PASSWORD_NOT_LONG_ENOUGH = 1,
        PASSWORD_NO_LOWERCASE_CHARACTER = 2,
        PASSWORD_NO_UPPERCASE_CHARACTER = 3,
        PASSWORD_NO_DIGITS = 4,
        PASSWORD_NO_SPECIAL_CHARACTERS = 5,
        PASSWORD_ALREADY_USED = 6,
        PASSWORD_OLD_PASSWORD_INCORRECT = 7,
        PASSWORD_CONFIRMATION_DOES_NOT_MATCH = 8,
        /// <summary>
        /// The codes run from 0 to 8 and then jump to 10 for the general error, leaving 9
        /// unassigned.
        /// </summary>
        PASSWORD_GENERAL_ERROR = 10
    }

    public enum PossibleScoringPointInTime
    {
        All = 0,
        OnlyCurrent = 1
    }

    public enum ProgressState
    {
        Untouched = 0,
        InProgress = 1,
        Passed = 2,
        Failed = 3,
        /// <summary>
        /// Empty is 9, leaving 4 to 8 unassigned after the four progress states.
        /// </summary>
        Empty = 9
    }

    public enum QualificationNotificationPeriodType
    {
        None = 0,
        DateAndTime = 1,
        Interval = 2
    }

    public enum QueuedMailState
    {
        /// <summary>
        /// States are not consecutive: -1, 0, 2, 42 and 200, with 1 unassigned. A range check such
        /// as state &gt; ToSend therefore covers Error, Testing and Sent together.
        /// </summary>
        TemplateDeactivated = -1,
        ToSend = 0,
        Error = 2,
        Testing = 42,
        Sent = 200
    }

    [Serializable]
    public enum Right
    {
        none = 0,
        read = 1,
        /// <summary>
        /// none, read and write rise as 0, 1 and 2, so a comparison such as right &gt;= read also
        /// admits write.
        /// </summary>
        write = 2
    }

    public enum StatusChangeReasons
    {
        /// <summary>
        /// Obsolete causes a build warning at each use of DefaultNoValueReason, but the member is
        /// still 0 and therefore still default(StatusChangeReasons).
        /// </summary>
        [Obsolete]
        DefaultNoValueReason = 0,
        /// <summary>
        /// The remaining reasons run from 1 to 27 without gaps.
        /// </summary>
        VoluntaryOverrideOperation = 1,
        ModuleItemExpiration = 2,
        DailyUpdate = 3,
        EduOfferUpdate = 4,
        UserItemStatusUpdate = 5,
        StatsUpdate = 6,
        StateForThemeForUserCalculate = 7,
        TrainingActionRegister = 8,
        TasTestSessionSave = 9,
        StatsModuleItemExpire = 10,
        StatsThemeSessionStart = 11,
        UserTestStatusUpdate = 12,
        ThemeDataUpdate = 13,
        ScormSessionFinish = 14,
        ScormDataDeletion = 15,
        ItemSave = 16,
        RecertificationApply = 17,
        LMSAPIiProcessRequest = 18,
        ScormSessionFinishedByTimeout = 19,
        VideoStartedByUser = 20,
        VideoEndedByUser = 21,
        VideoStartedBySystem = 22,
        VideoEndedBySystem = 23,
        VideoStatusRecalculated = 24,
        CloseStatusNoEduTimeYearSpan = 25,
        CloseStatusCalendarYearlyBegin = 26,
        CompleteStatusByCorrectionView = 27
    }

    [Flags]
    public enum TargetGroupFilterType
    {
        /// <summary>
        /// All is declared as 3, the bitwise OR of Users 1 and Content 2, so All.HasFlag(Users) and
        /// All.HasFlag(Content) both hold.
        /// </summary>
        All = 3,
        Users = 1,
        Content = 2
    }

    [Serializable]
    public enum TasPlayer
    {
        Old = 1,
        New = 2,
        Alternative = 3
    }

    public enum TgAssignmentType
    {
        Unknown = 0,
        Manual = 1,
        Userimport = 2,
        Webservice = 3,
        WebAPI = 4,
        AzureUserSync = 5,
        TargetGroupAssignment = 6,
        SelfRegistration = 7
    }

    public enum TimeUnits
    {
        Day = 0,
        Hour = 1
    }

    public enum TrainingTitlesSelectionType
    {
        All = 0,
        TrainingTitlesWithDate = 1,
        TrainingTitlesWithoutDate = 2
    }

    public enum UIMessageCodes
    {
        None = -1,
        FileNotAvailable = 4000,
        ExpiredUserItemRatingOption = 1233,
        XtcCancellationSuccessful = 5000
    }

    /// <summary>
    /// This enum is backed by short rather than int and uses the single-bit values 1, 2 and 4, so
    /// all three modes together give 7.
    /// </summary>
    [Flags]
    public enum UserItemAssignmentMode : short
    {
        EduOfferTargetGroupChain = 1,
        DirectAssignedChildItem = 2,
        DirectAssignedItem = 4
    }

    public enum UserItemStatusCondition
    {
        None = 0,
        ReadyForScore = 1,
        WillExpire = 2,
        Expired = 3,
        VoluntarilyOverridden = 4
    }

    public enum UserNotificationType
    {
        Unknown = -1,
        ModuleStatus = 0,
        ModuleAvailability = 1,
        YearStatusResetFirstNotification = 10,
        YearStatusResetSecondNotification = 11,
        YearStatusResetFinalNotification = 12,
        CalendarYearlyBeginNotification = 15,
        CalendarYearlyExpireNotification = 16
    }

    public enum VideoPlatformType
    {
        Unknown = 0,
        Youtube = 1,
        MicrosoftStream = 2,
        Viwis = 3,
        ThreeQ = 4
    }

    [Flags]
    public enum VoluntaryOverrideTrigger
    {
        /// <summary>
        /// RequalificationAndRecertification is 3, the OR of its two triggers, so both bits are set
        /// in it, while None is the empty set.
        /// </summary>
        None = 0,
        Requalification = 1,
        Recertification = 2,
        RequalificationAndRecertification = 3
    }
}
