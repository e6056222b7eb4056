/*
 * Declares small enumerations in five namespaces: forum notification settings, list filters, mail
 * template options, a sort order and organisation unit dependency checks. They hold no logic and
 * only name integer values, so stored or passed numbers keep their meaning only while each member
 * keeps its value.
 */
using System;

namespace Veldabex.Core.Enums.Communication
{
    [Serializable]
    public enum ForumNotificationInterval
    {
        Never = 0,
        ASAP = 1,
        Daily = 2,
        TwiceDaily = 3
    }

    [Serializable]
    public enum ForumNotificationRecipientType
    {
        TargetGroupAuthorized = 0,
        SpecifiedRecipients = 1,
        All = 2
    }
}

namespace Veldabex.Core.Enums.Filtering
{
    [Serializable]
    public enum Assignment
    {
        /// <summary>
        /// In these filter enums All is -1, which lies outside the values of the real choices, so
        /// it can be told apart from any single state.
        /// </summary>
        All = -1,
        ChainAssigned = 1,
        DirectAssignment = 2,
        NotAssigned = 3,
        Supplement = 4
    }

    [Serializable]
    public enum Certificate
    {
        All = -1,
        Recieved = 1,
        NotRecieved = 2,
        NotAvailable = 3,
        NotRecievedNotAvailable = 4
    }

    [Serializable]
    public enum ItemsStatus
    {
        All = -1,
        /// <summary>
        /// Untouched to Failed use 0 to 3, the same numbers as ProgressState, so an integer cast
        /// between the two would keep those four meanings.
        /// </summary>
        Untouched = 0,
        InProgress = 1,
        Passed = 2,
        Failed = 3
    }
}

namespace Veldabex.Core.Enums.MailTemplate
{
    public enum LineSeparator
    {
        PlainText = 0,
        Html = 1
    }

    public enum MailTemplateCategoryType
    {
        Unset = 0,
        SelfRegistration = 1,
        Registration = 2,
        Login = 3,
        LearningProgrammes = 4,
        Tests = 5,
        Trainings = 6,
        Forums = 7,
        DataExchangeAreas = 8,
        Appointments = 9,
        News = 10,
        StatusOverride = 11,
        Correction = 12,
        Modules = 13,
        Requalification = 14,
        Rating = 15,
        EducationCatalog = 16,
        EducationTime = 17
    }

    public enum MailTemplateSenderType
    {
        Standard = 0,
        OrganisationUnit = 1
    }

    public enum MailTemplateSignatureType
    {
        Standard = 0,
        OrganisationUnit = 1
    }
}

namespace Veldabex.Core.Enums.Sorting
{
    public enum EducationCard
    {
        StartDateAsc = 1,
        StartDateDesc = 2
    }
}

namespace Veldabex.Core.Enums.Validation
{
    public enum OrganisationUnitDependencies
    {
        /// <summary>
        /// Values are powers of two, so several dependencies can be combined in one integer with
        /// bitwise OR, e.g. 1 | 8 = 9. The type has no Flags attribute, so ToString prints such a
        /// sum as the bare number.
        /// </summary>
        TrainingOrganization = 1,
        ItemAuthorization = 2,
        TargetGroupAuthorization = 4,
        MailTemplateOUVariant = 8,
        TargetGroupAssignmentsDesign = 16,
        TrainingSeatsAlocation = 32,
        MailTemplateOUVariantDeleted = 64
    }
}
