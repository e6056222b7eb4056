/*
 * Fixed English display texts, grouped by name prefix with one blank-line block per enumeration.
 * They are const because attribute arguments such as a DescriptionAttribute text must be
 * compile-time constants. A const value is copied into every assembly that uses it when that
 * assembly is compiled, so after a text changes, those assemblies show the old text until they are
 * rebuilt.
 */
namespace Veldabex.Core.Resources
{
    /// <summary>
    /// Display texts of the Core enumerations (used as their <see cref="System.ComponentModel.DescriptionAttribute"/>).
    /// </summary>
    public static class ResourceWrapper
    {
        /// <summary>
        /// Each constant's name is what code refers to, and only its string is shown. A text can
        /// change without touching any reference, but renaming a constant breaks every place that
        /// uses it.
        /// </summary>
        public const string ResourceValueAccessModeRequestStateOk = "Access granted";
        public const string ResourceValueAccessModeRequestStateUserNotAuthenticated = "User not authenticated";
        public const string ResourceValueAccessModeRequestStateDataNotFound = "Data not found";
        public const string ResourceValueAccessModeRequestStateUnknownMandator = "Unknown mandator";
        public const string ResourceValueAccessModeRequestStateApplicationError = "Application error";
        public const string ResourceValueAccessModeRequestStateNopermission = "No permission";
        public const string ResourceValueAccessModeRequestStateUserBlocked = "User blocked";
        public const string ResourceValueAccessModeRequestStatePasswordMustBeChanged = "Password must be changed";

        public const string ResourceValueApiUserContactTypeBusiness = "Business";
        public const string ResourceValueApiUserContactTypePersonal = "Personal";

        /// <summary>
        /// The name keeps its own spelling while the shown text reads "Organisational unit". Code
        /// matches the name, and users see the text.
        /// </summary>
        public const string ResourceValueAuthorizationLevelOrganiationalUnit = "Organisational unit";
        public const string ResourceValueAuthorizationLevelGlobal = "Global";

        /// <summary>
        /// Each text names who or what made the change: an administrator, the user, the daily job
        /// or the user import.
        /// </summary>
        public const string ResourceValueCertificationPeriodActionTypeAdminSetBeginPeriod = "Begin of period set by administrator";
        public const string ResourceValueCertificationPeriodActionTypeAdminSetCertificationPeriod = "Certification period set by administrator";
        public const string ResourceValueCertificationPeriodActionTypeAdminAssignedItem = "Item assigned by administrator";
        public const string ResourceValueCertificationPeriodActionTypeUserAchievedGreenStatus = "User achieved green status";
        public const string ResourceValueCertificationPeriodActionTypeDailyJobCertificationPeriod = "Certification period set by daily job";
        public const string ResourceValueCertificationPeriodActionTypeDailyJobExpiredItem = "Item expired (daily job)";
        public const string ResourceValueCertificationPeriodActionTypeUserImportJobAssignedItem = "Item assigned by user import";

        public const string ResourceValueCertificationTypeNone = "None";
        public const string ResourceValueCertificationTypeFixInterval = "Fixed interval";
        public const string ResourceValueCertificationTypeCalendarYearlyRecurrent = "Calendar year, recurrent";
        public const string ResourceValueCertificationTypeCalendarYearlyOnce = "Calendar year, once";

        /// <summary>
        /// The constant names use colours, while the texts give their meaning: green is "Valid",
        /// orange is "Expires soon" and red is "Expired".
        /// </summary>
        public const string ResourceValueUserItemStatusGreen = "Valid";
        public const string ResourceValueUserItemStatusOrange = "Expires soon";
        public const string ResourceValueUserItemStatusRed = "Expired";

        public const string ResourceValueExportFormatMicrosoftExcel = "Microsoft Excel";
        /// <summary>
        /// The shown text spells out the format and adds "(CSV)"; the constant's name keeps its own
        /// spelling.
        /// </summary>
        public const string ResourceValueExportFormatCommaSeperatedData = "Comma separated data (CSV)";
        public const string ResourceValueExportFormatAdobePdf = "Adobe PDF";
        public const string ResourceValueExportFormatMicrosoftWordDocument = "Microsoft Word document";
    }
}
