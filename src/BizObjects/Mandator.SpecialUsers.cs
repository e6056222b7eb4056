using System;
using System.Data;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// The mandator's technical users: the script user (imports, jobs) and the system user (actions of the application itself).
	/// </summary>
	public partial class Mandator
	{
		private AppUser _scriptUser;
		private AppUser _systemUser;

		/// <summary>The user that scripts and imports act as.</summary>
		public AppUser ScriptUser
		{
			get { return _scriptUser ?? (_scriptUser = GetSpecialUser(Text("Users.ScriptUser", "script"), UserType.Script)); }
		}

		/// <summary>The user that the application's own actions are done as.</summary>
		public AppUser SystemUser
		{
			get { return _systemUser ?? (_systemUser = GetSpecialUser(Text("Users.SystemUser", "system"), UserType.System)); }
		}

		private AppUser GetSpecialUser(string userName, UserType type)
		{
			DataRow row = BOUser.GetSpecialUser(userName, Id, type);
			if (row == null)
			{
				throw new InvalidOperationException(string.Format("Mandator {0} has no {1} user '{2}'.", Name, type, userName));
			}
			return AppUser.Get(CommonHelper.GetInt(row["user_id"], 0));
		}
	}
}
