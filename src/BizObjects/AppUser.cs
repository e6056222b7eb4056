using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using log4net;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.ConfigurationSections;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// A user as the application works with it: ids, mandator, language, personal data and (see AppUser.Rights.cs) rights.
	/// Get one with <see cref="Get(int, bool)"/> or <see cref="Get(string, bool)"/>; loaded users are cached for a while.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class AppUser
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(AppUser));

		/// <summary>
		/// Employment status of a user (column userStatus).
		/// </summary>
		public enum UserStatus
		{
			unknown = 0,
			resign = 1
		}

		private class CacheEntry
		{
			public AppUser User;
			public DateTime Loaded;
		}

		private static readonly ConcurrentDictionary<int, CacheEntry> _cache = new ConcurrentDictionary<int, CacheEntry>();

		private readonly DataRow _row;
		private Mandator _mandator;
		private List<Guid> _organisationUnits;
		private List<OrgUnitPosition> _organisationUnitsPositions;

		private AppUser(DataRow row)
		{
			_row = row;
			UserId = CommonHelper.GetInt(row["user_id"], 0);
			MandantId = CommonHelper.GetGuid(row["mandator_id"]);
			DescUserCn = StringColumn("descUserCn");
			Firstname = StringColumn("vorname");
			Lastname = StringColumn("nachname");
			Title = StringColumn("title");
			Email = StringColumn("email");
			SecurityId = CommonHelper.GetInt(Column("SecurityID"), 0);
			UserSex = (Gender)CommonHelper.GetInt(Column("gender"), (int)Gender.none);
			_languageId = CommonHelper.GetInt(Column("Language_ID"));
			RemindAppointment = CommonHelper.GetBool(Column("remindAppointment"), false);
			RemindAppointmentBefore = CommonHelper.GetInt(Column("remindAppointmentBefore"), 0);
			RemindForumAsap = CommonHelper.GetBool(Column("remindForumASAP"), false);
			RemindForumDaily = CommonHelper.GetBool(Column("remindForumDaily"), false);
			RemindNews = CommonHelper.GetBool(Column("remindNews"), false);
			RemindDataExchangeAsap = CommonHelper.GetBool(Column("remindDataExchangeASAP"), false);
			RemindDataExchangeDaily = CommonHelper.GetBool(Column("remindDataExchangeDaily"), false);
		}

		#region Loading

		/// <summary>
		/// Seconds a loaded user is reused (Technical.CachingTimeConfigsSeconds).
		/// </summary>
		private static int CacheSeconds
		{
			get { return VeldabexConfiguration.Technical.CachingTimeConfigsSeconds.Integer; }
		}

		/// <summary>
		/// The user with the given id.
		/// </summary>
		/// <param name="userId">id of the user</param>
		/// <param name="includeRoles">load the user's roles and rights at once (else on first use)</param>
		/// <exception cref="ArgumentException">there is no such user</exception>
		public static AppUser Get(int userId, bool includeRoles = true)
		{
			CacheEntry entry;
			if (_cache.TryGetValue(userId, out entry) && DateTime.UtcNow.Subtract(entry.Loaded).TotalSeconds < CacheSeconds)
			{
				if (includeRoles)
				{
					entry.User.LoadRights();
				}
				return entry.User;
			}

			var parms = new List<SqlParameter> { new SqlParameter("@intUserCn", userId) };
			AppUser user = Load("sp_GetUser", parms);
			if (user == null)
			{
				throw new ArgumentException(string.Format("There is no user with id {0}.", userId), nameof(userId));
			}
			if (includeRoles)
			{
				user.LoadRights();
			}
			_cache[userId] = new CacheEntry { User = user, Loaded = DateTime.UtcNow };
			return user;
		}

		/// <summary>
		/// The user with the given logon "mandator\login" (a login without mandator is one of the default mandator).
		/// </summary>
		/// <param name="logon">"mandator\login"</param>
		/// <param name="includeRoles">load the user's roles and rights at once (else on first use)</param>
		/// <exception cref="ArgumentException">there is no such user</exception>
		public static AppUser Get(string logon, bool includeRoles = true)
		{
			if (string.IsNullOrWhiteSpace(logon))
			{
				throw new ArgumentException("No logon given.", nameof(logon));
			}
			int pos = logon.IndexOf('\\');
			string mandatorName = pos < 0 ? BOMandator.DefaultMandatorName : logon.Substring(0, pos);
			string login = pos < 0 ? logon : logon.Substring(pos + 1);

			var parms = new List<SqlParameter>
			{
				new SqlParameter("@mandator_id", BOMandator.MandantId(mandatorName)),
				new SqlParameter("@logon", login)
			};
			AppUser user = Load("sp_GetUserByLogon", parms);
			if (user == null)
			{
				throw new ArgumentException(string.Format("There is no user '{0}'.", logon), nameof(logon));
			}
			if (includeRoles)
			{
				user.LoadRights();
			}
			_cache[user.UserId] = new CacheEntry { User = user, Loaded = DateTime.UtcNow };
			return user;
		}

		private static AppUser Load(string storedProcedure, List<SqlParameter> parms)
		{
			using (var dbAccess = new DbAccess())
			{
				DataSet ds;
				int result = dbAccess.GetDataSetRows(out ds, storedProcedure, parms);
				if (result != 0)
				{
					log.WarnFormat("{0} returned {1}", storedProcedure, result);
				}
				if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
				{
					return null;
				}
				return new AppUser(ds.Tables[0].Rows[0]);
			}
		}

		/// <summary>
		/// Forgets all loaded users (call after changing user data), so that they are read again.
		/// </summary>
		public static void ClearCaches()
		{
			_cache.Clear();
		}

		/// <summary>Loads the user's roles and rights (see AppUser.Rights.cs).</summary>
		partial void LoadRights();

		private object Column(string name)
		{
			return _row.Table.Columns.Contains(name) ? _row[name] : null;
		}

		private string StringColumn(string name)
		{
			object value = Column(name);
			return value == null || value == DBNull.Value ? string.Empty : value.ToString();
		}

		/// <summary>
		/// An attribute of the user by its (column) name; null when the user has no such attribute.
		/// </summary>
		public object this[string attributeName]
		{
			get
			{
				object value = Column(attributeName);
				return value == DBNull.Value ? null : value;
			}
		}

		#endregion

		#region Ids and personal data

		public int UserId { get; private set; }

		/// <summary>Id of the user's mandator.</summary>
		public Guid MandantId { get; private set; }

		/// <summary>The user's mandator.</summary>
		public Mandator Mandator
		{
			get { return _mandator ?? (_mandator = BOMandator.GetMandator(MandantId)); }
		}

		/// <summary>The login (without mandator).</summary>
		public string DescUserCn { get; private set; }

		/// <summary>The login (without mandator).</summary>
		public string UserName
		{
			get { return DescUserCn; }
		}

		/// <summary>The logon "mandator\login".</summary>
		public string LogonName
		{
			get { return Mandator.Name + "\\" + DescUserCn; }
		}

		public string Firstname { get; private set; }

		/// <summary>The first name (as used by the texts' {firstname} placeholder).</summary>
		public string Surname
		{
			get { return Firstname; }
		}

		public string Lastname { get; private set; }

		public string Title { get; private set; }

		/// <summary>First and last name.</summary>
		public string Name
		{
			get { return JoinNames(Firstname, Lastname); }
		}

		/// <summary>Title, first and last name.</summary>
		public string FullName
		{
			get { return JoinNames(Title, Firstname, Lastname); }
		}

		private static string JoinNames(params string[] parts)
		{
			return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
		}

		/// <summary>
		/// The text shown for a user that no longer exists (anonymised), in this user's language.
		/// </summary>
		public string AnonymisedUserName()
		{
			return ResourceString("AdminTool.General.AnonymisedUser");
		}

		public string Email { get; private set; }

		public Gender UserSex { get; private set; }

		/// <summary>Id of the user's role (column SecurityID).</summary>
		public int SecurityId { get; private set; }

		/// <summary>The user's id in the mandator's virtual classroom system (vitero or netucate).</summary>
		public string VirtualClassroomId
		{
			get { return Mandator.VirtualClassRoomProvider == Providers.vitero ? StringColumn("vitero_id") : StringColumn("netucate_id"); }
		}

		public bool RemindAppointment { get; set; }
		public int RemindAppointmentBefore { get; set; }
		public bool RemindForumAsap { get; set; }
		public bool RemindForumDaily { get; set; }
		public bool RemindNews { get; set; }
		public bool RemindDataExchangeAsap { get; set; }
		public bool RemindDataExchangeDaily { get; set; }

		/// <summary>Ids of the organisation units the user belongs to.</summary>
		public List<Guid> OrganisationUnits
		{
			get { return _organisationUnits ?? (_organisationUnits = BOUsersOrganisations.GetUserAssignedOrgUnits(UserId)); }
		}

		/// <summary>The organisation units the user belongs to, with the user's position in each.</summary>
		public List<OrgUnitPosition> OrganisationUnitsPositions
		{
			get { return _organisationUnitsPositions ?? (_organisationUnitsPositions = BOUsersOrganisations.GetUserAssignedOrgUnitsPositions(UserId)); }
		}

		#endregion

		#region Language, texts and dates

		private readonly int? _languageId;

		/// <summary>The user's language; the mandator's default language when the user has none.</summary>
		public int LanguageId
		{
			get { return _languageId ?? Mandator.DefaultLanguageId; }
		}

		/// <summary>The culture of the user's language.</summary>
		public CultureInfo CultureInfo
		{
			get { return Mandator.GetCulture(LanguageId); }
		}

		/// <summary>The text with the given key in the user's language (texts of the user's mandator).</summary>
		public string ResourceString(string key)
		{
			return Mandator.ResourceString(LanguageId, key);
		}

		/// <summary>The text with the given key in the user's language, formatted with the arguments in the user's culture.</summary>
		public string ResourceStringFormat(string key, params object[] args)
		{
			return Mandator.ResourceStringFormat(LanguageId, key, args);
		}

		/// <summary>The text with the given key followed by a separator (a label "Text:").</summary>
		public string ResourceStringWithSeparator(string key)
		{
			string text = ResourceString(key);
			return text.TrimEnd().EndsWith(":") ? text : text + ":";
		}

		/// <summary>
		/// The date and time of a column of the row in the user's culture (short date and time); empty when there is none.
		/// </summary>
		public string GetDateTimeString(DataRow row, string columnName)
		{
			if (row == null || !row.Table.Columns.Contains(columnName) || row.IsNull(columnName))
			{
				return string.Empty;
			}
			DateTime? value = CommonHelper.GetDate(row[columnName]);
			return GetDateTimeString(value, false);
		}

		/// <summary>
		/// The date (and time) in the user's culture; empty when there is none.
		/// </summary>
		public string GetDateTimeString(DateTime? value, bool dateOnly)
		{
			if (!value.HasValue)
			{
				return string.Empty;
			}
			return value.Value.ToString(dateOnly ? "d" : "g", CultureInfo);
		}

		/// <summary>
		/// A date (and time) written in the user's culture; null when the text is empty or no date.
		/// </summary>
		public DateTime? ParseDateTimeString(string text)
		{
			DateTime value;
			if (!string.IsNullOrWhiteSpace(text) && DateTime.TryParse(text, CultureInfo, DateTimeStyles.None, out value))
			{
				return value;
			}
			return null;
		}

		#endregion

		public override string ToString()
		{
			return LogonName;
		}
	}
}
