/*
 * Collects database table names as static readonly strings, so queries can refer to a table
 * through a member instead of repeating the literal.
 */
namespace Veldabex.Core.Constants.Database
{
	public static class TableConstants
	{
		public static readonly string ExternalItems = "tblExternalItems";

		public static readonly string EduOffers = "tblEduOffers";

		public static readonly string Qualifications = "tblQualifications";

		public static readonly string Modules = "tblModules";

		public static readonly string ModuleItems = "tblModuleItems";

		/// <summary>
		/// These two table names start with tblQualifications, so they do not follow the same
		/// pattern as the member names.
		/// </summary>
		public static readonly string QualificationItems = "tblQualificationsItems";

		public static readonly string QualificationTargetGroups = "tblQualificationsTargetGroups";

		public static readonly string Objects = "tblObjects";

		public static readonly string TargetGroup = "tblTargetGroups";

		public static readonly string TargetGroupsOUPermissions = "tblTargetGroupsOUPermissions";

		public static readonly string Themes = "tblThemes";

		public static readonly string ThemeStructures = "tblThemeStructures";
	}
}
