/*
 * Holds one user's account data for the admin tool, loads it from the database, tracks which
 * values were edited, validates them and writes them back. LoadDataFromDatabase fills the fields
 * and their "original" copies, so HasChanged can compare them later. Property setters call
 * ChangeDetected only when a value really differs. SaveDataToDatabase first calls BOUser.Import,
 * which also yields the id of a new user, and then writes the dependent records under that id:
 * contacts, custom attributes, target groups, organisation roles and organisation units. Validate
 * checks the logon, the password, uniqueness and custom attributes against the mandator's rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects.User;
using Veldabex.Core.Enums;
using System.Runtime.InteropServices;
using Veldabex.BizObjects;
using Veldabex.Core;
using Veldabex.Web.Model.AdminTool;
using WELRODOR.Utils;
using System.Globalization;

namespace Veldabex.BizObjects.Model.AdminTool
{
	[Serializable]
	[ComVisible(true)]
	public class UserModel : AbstractModelBase<int>, IValidatableObject, ITitledModel
	{
		#region Fields

		#region mandatory

		/// <summary>
		/// -1 marks a user with no database row yet. HasUserId, UserRoleName and SaveDataToDatabase
		/// all branch on it. The static initializer runs before any instance exists, so this always
		/// starts at -1.
		/// </summary>
		private int _id = _defaultValueForUserId;
		/// <summary>
		/// Default role id, also used by LoadDataFromDatabase when SecurityID is null.
		/// </summary>
		private int _role = 10; //Nutzer

		private string _firstName; //Vorname
		private string _lastName;
		private string _logon; //LoginName
		private string _title;

		/// <summary>
		/// After a load this holds only asterisks, one per stored character, not the stored value.
		/// </summary>
		private string _password;

		private string _internal_id; //PeaNr.
		private string _external_id; //GDVTeilnNr

		private string _company;
		private string _division;
		private string _office;
		private string _region;
		private string _area;

		private string _createdBy;
		private string _modifiedBy;

		private string _sso_id;

		private Gender _gender;

		private DateTime? _birthday;

		private DateTime? _expiresOn;

		private DateTime? _created;

		private DateTime? _modified;

		/// <summary>
		/// Guid.Empty until a load or a save sets it. SaveDataToDatabase replaces an empty value
		/// with the current user's mandator.
		/// </summary>
		private Guid _mandator_id = Guid.Empty;

		/// <summary>
		/// Set by the Password setter. It decides whether SaveDataToDatabase sends a password and
		/// whether ValidatePassword runs.
		/// </summary>
		private bool _passwordChanged;

		private bool _blocked;

		/// <summary>
		/// Keyed by organisation role id as a string, because SaveDataToDatabase parses each key
		/// back with new Guid(key). The value tells whether the user holds that role.
		/// </summary>
		private Dictionary<string, bool> _organisationRoles = new Dictionary<string, bool>();

		/// <summary>
		/// Loaded with the same ids, each prefixed "Orig". Changes here never call ChangeDetected.
		/// </summary>
		private Dictionary<string, bool> _organisationRolesOrig = new Dictionary<string, bool>();

		#endregion mandatory

		private int? _language_id;
		private Guid? _firstTalnoniaSeminar_id;
		private Guid? _currentTalnoniaSeminar_id;

		private BOUser.ContactData _businessData;
		private BOUser.ContactData _privateData;

		private BOUser.GDV.UserAttributes _gdvAttributes;

		/// <summary>
		/// Forty slots, one per customAttribute1 to customAttribute40 column, filled at index
		/// column number minus one.
		/// </summary>
		private string[] _customAttributes = new string[40];

		/// <summary>
		/// Filled with the same values as _customAttributes during the load. HasChanged compares
		/// the two arrays element by element.
		/// </summary>
		private string[] _originalCustomAttributes = new string[40];

		private AppUser.UserStatus _userStatus;

		private DateTime? _userStatusStart;

		private bool _has_importer_id;
		private bool _isQualifiedTrainer;

		private string _teamsLink;
		private string _instanceLink;

		/// <summary>
		/// Set only by the TeamsLink setter and cleared by ResetChanges. SaveDataToDatabase uses it
		/// to decide whether trainer links are updated.
		/// </summary>
		private bool _teamsLinkChanged;

		private Guid? _azureId;

		private string _gutberatenId;
		
		private string _netucateId;

		private int? _viteroId;

		private List<int> _assignedTargetGroups = new List<int>();
		private Dictionary<int, string> _assignedTargetGroupsWithTitles = new Dictionary<int, string>();

		/// <summary>
		/// Snapshot taken at load time. HasChanged and SaveDataToDatabase compare it with
		/// _assignedTargetGroups to find removals.
		/// </summary>
		private List<int> _originalAssignedTargetGroups = new List<int>();

		private List<int> _managerForTargetGroups = new List<int>();
		private Dictionary<int, string> _managerForTargetGroupsWithTitles = new Dictionary<int, string>();
		private List<int> _originalManagerForTargetGroups = new List<int>();

		/// <summary>
		/// Rows queued for other users' boss roles. The columns are created lazily in
		/// BossesForNewUser, and the table is emptied after a save.
		/// </summary>
		private DataTable _bossesForNewUser = new DataTable();

		/// <summary>
		/// Not serialized, so it is null after deserialization and the UserMandator getter fetches
		/// it again.
		/// </summary>
		[NonSerialized]
		private Mandator _userMandator;
		/// <summary>
		/// Maps each organisation unit id to the user's position in it. The property setter keeps
		/// this non-null.
		/// </summary>
		private Dictionary<Guid, OrganisationUnitPosition> _organisationUnits = new Dictionary<Guid, OrganisationUnitPosition>();

		/// <summary>
		/// Not serialized; rebuilt lazily from UserMandator by the PasswordSettings getter.
		/// </summary>
		[NonSerialized]
		private PasswordSettings _passwordSettings;

		#endregion Fields

		#region Properties

		//per Default gibt ModelBase<int> bereits einen id: int zurück
		//hier geben wir den UserId als Wrapper zurück
		//=> den Wert des id von ModelBase müssen wir selber
		//verwalten, aber damit alle Erkennung etc. funktioniert
		//müssen wir UserId als NotViewEquatable markieren
		[NotViewEquatable]
		public int UserID
		{
			get
			{
				return _id;
			}
			set
			{
				if (_id != value)
				{
					ChangeDetected();
					_id = value;
				}
			}
		}

		[NotViewEquatable]
		public TgAssignmentType TgAssignmentType { get; set; }

		/// <summary>
		/// Unlike most setters, this one calls no ChangeDetected. A changed language alone does not
		/// raise the base change flag.
		/// </summary>
		public int? Language_Id
		{
			get
			{
				return _language_id;
			}
			set
			{
				_language_id = value;
			}
		}

		/// <summary>
		/// Same pattern as the other setters: ChangeDetected runs before the assignment and only
		/// when the value actually differs, so setting an equal value keeps the model unchanged.
		/// </summary>
		public string FirstName
		{
			get
			{
				return _firstName;
			}
			set
			{
				if (_firstName != value)
				{
					ChangeDetected();
					_firstName = value;
				}
			}
		}

		public string LastName
		{
			get
			{
				return _lastName;
			}
			set
			{
				if (_lastName != value)
				{
					ChangeDetected();
					_lastName = value;
				}
			}
		}

		[Required]
		public string Logon
		{
			get
			{
				return _logon;
			}
			set
			{
				if (_logon != value)
				{
					ChangeDetected();
					_logon = value;
				}
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				if (_password != value)
				{
					ChangeDetected();
					// The flag is set on the field directly, so a single ChangeDetected call
					// covers both the flag and the new password.
					_passwordChanged = true;
					_password = value;
				}
			}
		}

		public bool PasswordChanged
		{
			get
			{
				return _passwordChanged;
			}
			set
			{
				if (_passwordChanged != value)
				{
					ChangeDetected();
					_passwordChanged = value;
				}
			}
		}

		/// <summary>
		/// When true, SaveDataToDatabase sends Password unchanged as the encrypted password instead
		/// of encrypting it.
		/// </summary>
		[NotViewEquatable]
		public bool PasswordAlreadyEncrypted { get; set; }

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title != value)
				{
					ChangeDetected();
					_title = value;
				}
			}
		}

		public string InternalID
		{
			get
			{
				return _internal_id;
			}
			set
			{
				if (_internal_id != value)
				{
					ChangeDetected();
					_internal_id = value;
				}
			}
		}

		public string ExternalID
		{
			get
			{
				return _external_id;
			}
			set
			{
				if (_external_id != value)
				{
					ChangeDetected();
					_external_id = value;
				}
			}
		}

		public string SsoID
		{
			get
			{
				return _sso_id;
			}
			set
			{
				if (_sso_id != value)
				{
					ChangeDetected();
					_sso_id = value;
				}
			}
		}

		public Gender Gender
		{
			get
			{
				return _gender;
			}
			set
			{
				if (_gender != value)
				{
					ChangeDetected();
					_gender = value;
				}
			}
		}

		public DateTime? Birthday
		{
			get
			{
				return _birthday;
			}
			set
			{
				if (_birthday != value)
				{
					ChangeDetected();
					_birthday = value;
				}
			}
		}

		public DateTime? ExpiresOn
		{
			get
			{
				return _expiresOn;
			}
			set
			{
				if (_expiresOn != value)
				{
					ChangeDetected();
					_expiresOn = value;
				}
			}
		}

		public bool Blocked
		{
			get
			{
				return _blocked;
			}
			set
			{
				if (_blocked != value)
				{
					ChangeDetected();
					_blocked = value;
				}
			}
		}

		public int Role
		{
			get
			{
				return _role;
			}
			set
			{
				if (_role != value)
				{
					ChangeDetected();
					_role = value;
				}
			}
		}

		public string Division
		{
			get
			{
				return _division;
			}
			set
			{
				if (_division != value)
				{
					ChangeDetected();
					_division = value;
				}
			}
		}

		public string Office
		{
			get
			{
				return _office;
			}
			set
			{
				if (_office != value)
				{
					ChangeDetected();
					_office = value;
				}
			}
		}

		public string Company
		{
			get
			{
				return _company;
			}
			set
			{
				if (_company != value)
				{
					ChangeDetected();
					_company = value;
				}
			}
		}

		public string Region
		{
			get
			{
				return _region;
			}
			set
			{
				if (_region != value)
				{
					ChangeDetected();
					_region = value;
				}
			}
		}

		public Dictionary<string, bool> OrganisationRoles
		{
			get
			{
				return _organisationRoles;
			}
			set
			{
				// Compares references, not contents. Assigning another dictionary with the same
				// entries still counts as a change.
				if (_organisationRoles != value)
				{
					ChangeDetected();
					_organisationRoles = value;
				}
			}
		}

		[NotViewEquatable]
		public Dictionary<string, bool> OrganisationRolesOrig
		{
			get
			{
				return _organisationRolesOrig;
			}
			set
			{
				if (_organisationRolesOrig != value)
				{
					ChangeDetected();
					_organisationRolesOrig = value;
				}
			}
		}

		/// <summary>
		/// Wegen ResetChanges() muss das Flag selber mitgeführt werden
		/// </summary>
		public override void ResetChanges()
		{
			base.ResetChanges();

			// The base reset does not know this flag, so it is cleared here to keep it in step
			// with the other change state.
			_teamsLinkChanged = false;
		}

		public string TeamsLink
		{
			get { return _teamsLink; }
			set
			{
				if (_teamsLink != value)
				{
					ChangeDetected();
					_teamsLinkChanged = true;
					_teamsLink = value;
				}
			}
		}

		public string InstanceLink
		{
			get { return _instanceLink; }
			set
			{
				if (_instanceLink != value)
				{
					ChangeDetected();
					_instanceLink = value;
				}
			}
		}

		/// <summary>
		/// Adds the role when the id is new or changes it when the value differs, and flags a
		/// change only in those two cases. Setting the same value again does nothing.
		/// </summary>
		public void UpdateOrganisationRole(string id, bool val)
		{
			if (!_organisationRoles.ContainsKey(id))
			{
				ChangeDetected();
				_organisationRoles.Add(id, val);
			}
			else
			{
				if (val != _organisationRoles[id])
				{
					ChangeDetected();
					_organisationRoles[id] = val;
				}
			}
		}

		/// <summary>
		/// Same add-or-update logic as UpdateOrganisationRole, but it never flags a change, so the
		/// original state can be adjusted without marking the model edited.
		/// </summary>
		public void UpdateOrganisationRoleOrig(string id, bool val)
		{
			if (!_organisationRolesOrig.ContainsKey(id))
			{
				_organisationRolesOrig.Add(id, val);
			}
			else
			{
				if (val != _organisationRolesOrig[id])
				{
					_organisationRolesOrig[id] = val;
				}
			}
		}

		[NotViewEquatable]
		public int TabIndex { get; set; }

		public override bool HasChanged
		{
			get
			{
				// Target group lists are compared as sets by containment plus count. Original
				// {1,2} and current {2,1} count as unchanged. Current {1,3} fails All and counts
				// as changed. Current {1,2,3} passes All but differs in count, so it also counts
				// as changed. Reading the contact and attribute properties here creates those
				// objects if they do not exist yet.
				return base.HasChanged ||
					BusinessContact.HasChanged ||
					PrivateContact.HasChanged ||
					GDVAttributes.HasChanged ||
					Enumerable.SequenceEqual(_originalCustomAttributes, _customAttributes) == false ||
					_originalAssignedTargetGroups.All(tagID => _assignedTargetGroups.Contains(tagID)) == false ||
					_originalAssignedTargetGroups.Count != _assignedTargetGroups.Count ||
					_originalManagerForTargetGroups.All(tgmID => _managerForTargetGroups.Contains(tgmID)) == false ||
					_originalManagerForTargetGroups.Count != _managerForTargetGroups.Count ||
					(_originalModel != null && !ValueEquality.AreDictionariesEqual(((UserModel)_originalModel).OrganisationUnits, OrganisationUnits));
			}
		}

		public BOUser.ContactData BusinessContact
		{
			get
			{
				if (_businessData == null)
				{
					// The mandator and user id are fixed when the object is created.
					// LoadDataFromDatabase sets _mandator_id first for that reason, and
					// SaveDataToDatabase passes the final UserID again before saving.
					_businessData = new BOUser.ContactData(_mandator_id, _id, BOUser.ContactType.business);
				}
				return _businessData;
			}
		}

		public BOUser.ContactData PrivateContact
		{
			get
			{
				if (_privateData == null)
				{
					_privateData = new BOUser.ContactData(_mandator_id, _id, BOUser.ContactType.personal);
				}
				return _privateData;
			}
		}

		public BOUser.GDV.UserAttributes GDVAttributes
		{
			get
			{
				if (_gdvAttributes == null)
				{
					_gdvAttributes = new BOUser.GDV.UserAttributes(_mandator_id, _id);
				}
				return _gdvAttributes;
			}
		}

		/// <summary>
		/// Only a getter, but it returns the array itself, so callers edit the slots in place.
		/// HasChanged then sees the edits against _originalCustomAttributes.
		/// </summary>
		public string[] CustomAttributes
		{
			get
			{
				return _customAttributes;
			}
		}

		public Guid? FirstTalnoniaSeminarID
		{
			get
			{
				return _firstTalnoniaSeminar_id;
			}
			set
			{
				if (_firstTalnoniaSeminar_id != value)
				{
					ChangeDetected();
					_firstTalnoniaSeminar_id = value;
				}
			}
		}

		public Guid? CurrentTalnoniaSeminarID
		{
			get
			{
				return _currentTalnoniaSeminar_id;
			}
			set
			{
				if (_currentTalnoniaSeminar_id != value)
				{
					ChangeDetected();
					_currentTalnoniaSeminar_id = value;
				}
			}
		}

		/// <summary>
		/// Replacing or editing this list calls no ChangeDetected. HasChanged picks up the
		/// difference by comparing it with the snapshot.
		/// </summary>
		public List<int> AssignedTargetGroups
		{
			get { return _assignedTargetGroups; }
			set { _assignedTargetGroups = value; }
		}

		[NotViewEquatable]
		public Dictionary<int, string> AssignedTargetGroupsWithTitles
		{
			get { return _assignedTargetGroupsWithTitles; }
			set { _assignedTargetGroupsWithTitles = value; }
		}

		public List<int> ManagerForTargetGroups
		{
			get { return _managerForTargetGroups; }
			set { _managerForTargetGroups = value; }
		}

		[NotViewEquatable]
		public Dictionary<int, string> ManagerForTargetGroupsWithTitles
		{
			get { return _managerForTargetGroupsWithTitles; }
			set { _managerForTargetGroupsWithTitles = value; }
		}

		public Guid Mandator_Id
		{
			get { return _mandator_id; }
			set { _mandator_id = value; }
		}

		public string CreatedBy
		{
			get { return _createdBy; }
		}

		public string ModifiedBy
		{
			get { return _modifiedBy; }
		}

		public DateTime? Created
		{
			get { return _created; }
		}

		public DateTime? Modified
		{
			get { return _modified; }
		}

		public ModifiedData ModifiedData
		{
			get
			{
				// Copies the four audit values from the load into a ModifiedData value.
				var result = ModifiedData.EmptyData;
				result.Created = Created;
				result.CreatedBy = CreatedBy;
				result.Modified = Modified;
				result.ModifiedBy = ModifiedBy;
				return result;
			}
		}

		public string ModelTitle
		{
			get
			{
				// Builds "Last, First (logon)". With LastName "L", FirstName "F" and Logon "lg"
				// the result is "L, F (lg)". A first name without a last name is ignored, giving
				// just "lg".
				string name = string.Empty;
				if (!string.IsNullOrEmpty(LastName))
				{
					name = string.Format("{0}", LastName);
					if (!string.IsNullOrEmpty(FirstName))
					{
						name = string.Format("{0}, {1}", name, FirstName);
					}
				}
				return string.IsNullOrEmpty(name) ? Logon : string.Format("{0} ({1})", name, Logon);
			}
		}

		private static readonly int _defaultValueForUserId = -1;
		public bool HasUserId
		{
			get { return UserID != _defaultValueForUserId; }
		}

		public DataTable BossesForNewUser
		{
			get
			{
				// The columns are added only on the first access, so later reads reuse the same
				// table and its rows.
				if (_bossesForNewUser.Columns.Count == 0)
				{
					//columns
					_bossesForNewUser.Columns.Add("user_id", typeof(string));
					_bossesForNewUser.Columns.Add("login", typeof(string));
					_bossesForNewUser.Columns.Add("lastname", typeof(string));
					_bossesForNewUser.Columns.Add("firstname", typeof(string));
					_bossesForNewUser.Columns.Add("hasOrganisationRole_id", typeof(string));
					_bossesForNewUser.Columns.Add("hasOrganisationRoleName", typeof(string));
				}
				return _bossesForNewUser;
			}
		}

		public AppUser.UserStatus UserStatus
		{
			get { return _userStatus; }
			set
			{
				if (_userStatus != value)
				{
					ChangeDetected();
					_userStatus = value;
				}
			}
		}

		public DateTime? UserStatusStart
		{
			get { return _userStatusStart; }
			set
			{
				if (_userStatusStart != value)
				{
					ChangeDetected();
					_userStatusStart = value;
				}
			}
		}

		/// <summary>
		/// Azure id - The user's ID from azure (oid)
		/// </summary>
		public Guid? AzureId { 
			get
			{
				return _azureId;
			}
			set
			{
				if (_azureId != value)
				{
					ChangeDetected();
					_azureId = value;
				}
			}
		}

		public string GutberatenId
		{
			get { return _gutberatenId; }
			set
			{
				if (_gutberatenId != value)
				{
					ChangeDetected();
					_gutberatenId = value;
				}
			}
		}

		public string NetucateId
		{
			get { return _netucateId; }
			set
			{
				if (_netucateId != value)
				{
					ChangeDetected();
					_netucateId = value;
				}
			}
		}

		public int? ViteroId
		{
			get { return _viteroId; }
			set
			{
				if (_viteroId != value)
				{
					ChangeDetected();
					_viteroId = value;
				}
			}
		}

		public Dictionary<Guid, OrganisationUnitPosition> OrganisationUnits
		{
			get { return _organisationUnits; }
			set
			{
				// Null empties the existing dictionary instead of storing null, so the getter
				// never returns null.
				if (value != null)
				{
					_organisationUnits = value;
				}
				else
				{
					_organisationUnits.Clear();
				}
			}
		}

		/// <summary>
		/// Will determine whether at least one organisation unit was newly added to this model.
		/// </summary>
		/// <returns></returns>
		public bool OrganisationUnitAdded()
		{
			// With no original model this is an insert, and any unit counts as added.
			if (_originalModel == null)
			{
				// an insert should insert at least one OU mapping
				return OrganisationUnits.Count > 0;
			}
			// Except compares whole key/value pairs, so a unit already present whose position
			// changed also counts as added.
			return OrganisationUnits.Except(((UserModel)_originalModel).OrganisationUnits).Any();
		}

		#region helper properties

		[NotViewEquatable]
		protected Mandator UserMandator
		{
			get
			{
				// Looked up once from _mandator_id and cached. If it is read before _mandator_id
				// is set, the mandator for Guid.Empty is looked up and kept.
				return _userMandator ?? (_userMandator = BOMandator.GetMandator(_mandator_id));
			}
		}

		[NotViewEquatable]
		public PasswordSettings PasswordSettings
		{
			get
			{
				if (_passwordSettings == null)
				{
					// Built from the mandator's minimum length, history length and required
					// characters, and cached for later password checks.
					_passwordSettings = new PasswordSettings(UserMandator.PasswordMinimumLength, UserMandator.PasswordHistoryLength, UserMandator.PasswordRequiredChars);
				}
				return _passwordSettings;
			}
		}

        /// <summary>
        /// Is there an ImporterID supplied that might cause, that
        /// this user cannot be identified the next time by its id (i.e.
        /// the next synchronisation)? Could set after sync only.
        /// </summary>
        public bool HasImporterID
        {
            get { return _has_importer_id; }
            set
            {
                // SaveDataToDatabase passes the inverse of this flag to BOUser.Import.
                if (_has_importer_id != value)
                {
                    _has_importer_id = value;
                    ChangeDetected();
                }
            }
        }
		#endregion helper properties

		#endregion Properties

		public bool IsQualifiedTrainer
		{
			get
			{
				return _isQualifiedTrainer;
			}
			set
			{
				if (_isQualifiedTrainer != value)
				{
					_isQualifiedTrainer = value;
					ChangeDetected();
				}
			}
		}

		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
            // The current user's mandator is used first; the database row overrides it when a row
            // exists.
            _mandator_id = currentUser.MandantId;
			DataRow user = BOUser.Select(_id);
			if (user != null)
			{
				//dieses Model muss unabhängig vom mandantID funktionieren
				//=> mandator_id des Response der Datenbank entnehmen
				_mandator_id = CommonHelper.GetGuid(user["mandator_id"]);

				//Felder auf dem Schritt Datenbasis
				_logon = user.IsNull("descUserCn") ? string.Empty : user["descUserCn"].ToString();
				// Only the length of the stored password survives, as asterisks. Because the field
				// is set directly, PasswordChanged stays false and a later save sends no password.
				_password = user.IsNull("Passwort") ? string.Empty : new string('*', user["Passwort"].ToString().Length);

				//Felder auf dem Schritt Teilnehmer
				_firstName = user.IsNull("vorname") ? string.Empty : user["vorname"].ToString();
				_lastName = user.IsNull("nachname") ? string.Empty : user["nachname"].ToString();
				_title = user.IsNull("title") ? string.Empty : user["title"].ToString();
				_internal_id = user.IsNull("employeeId") ? string.Empty : user["employeeId"].ToString();
				_external_id = user.IsNull("registernumber") ? string.Empty : user["registernumber"].ToString();
				_sso_id = user.IsNull("sso_id") ? string.Empty : user["sso_id"].ToString();
				_birthday = user.IsNull("birthday") ? null : CommonHelper.GetDate(user["birthday"]);
				_gender = user.IsNull("gender") ? Gender.none : (Gender)user["gender"];

				//Felder auf dem Schritt Berechtigung
				_role = user.IsNull("SecurityID") ? 10 : (int)user["SecurityID"];
				_expiresOn = user.IsNull("accountExpiresOn") ? null : CommonHelper.GetDate(user["accountExpiresOn"]);
				// The column is read as a byte without a null check; any value above zero means
				// blocked.
				_blocked = ((byte)user["blocked"]) > 0;

				//Felder auf dem Schritt "mehr"
				if (!user.IsNull("Language_ID"))
				{
					// When the column is null, the language id keeps whatever value it already
					// had.
					_language_id = (int)user["Language_ID"];
				}
				_firstTalnoniaSeminar_id = CommonHelper.GetGuid(user["firstTalnoniaSeminarId"]);
				_currentTalnoniaSeminar_id = CommonHelper.GetGuid(user["currentTalnoniaSeminarId"]);

				_userStatus = user.IsNull("userStatus") ? AppUser.UserStatus.unknown : (AppUser.UserStatus)user["userStatus"];
				_userStatusStart = user.IsNull("userStatusStart") ? null : CommonHelper.GetDate(user["userStatusStart"]);

				_created = CommonHelper.GetDate(user["created"]);
				_modified = CommonHelper.GetDate(user["modified"]);

				_createdBy = user.IsNull("createdByUser") ? string.Empty : user["createdByUser"].ToString();
				_modifiedBy = user.IsNull("modifiedByUser") ? string.Empty : user["modifiedByUser"].ToString();

				// These loads come after _mandator_id is set above, so the lazily created contacts
				// get the row's mandator.
				BusinessContact.LoadDataFromDatabase();
				PrivateContact.LoadDataFromDatabase();

				_company = user.IsNull("companyAD") ? string.Empty : user["companyAD"].ToString();
				_region = user.IsNull("region") ? string.Empty : user["region"].ToString();
				_division = user.IsNull("division") ? string.Empty : user["division"].ToString();
				_office = user.IsNull("office") ? string.Empty : user["office"].ToString();

                _has_importer_id = !user.IsNull("importer_id");

				_isQualifiedTrainer = CommonHelper.GetInt(user["isQualifiedTrainer"], 0) == 1;

				_teamsLink = user.IsNull("teamsLink") ? string.Empty : user["teamsLink"].ToString();
				_instanceLink = user.IsNull("instanceLink") ? string.Empty : user["instanceLink"].ToString();

				// vorhandene rollen des nutzers holen
				if (currentUser.Mandator.UserManagementSupportsBossHierarchy)
				{
					// Roles are read only when the mandator supports a boss hierarchy.
					// Dictionary.Add throws on a duplicate id, so calling this load twice on the
					// same instance would fail here.
					DataTable orgtable = BOOrganisationRoles.Instance.GetOrganisationRolesOfUser(_mandator_id, BOOrganisationRoles.NotifyType.Undef, UserID);
					foreach (DataRow row in orgtable.Rows)
					{
						_organisationRoles.Add(row["id"].ToString(), (!String.IsNullOrEmpty(row["user_id"].ToString())));
						_organisationRolesOrig.Add("Orig" + row["id"].ToString(), (!String.IsNullOrEmpty(row["user_id"].ToString())));
					}
				}

				GDVAttributes.LoadDataFromDatabase();

				// Extended user properties
				for (int i = 1; i <= 40; i++)
				{
					// Each value goes into both arrays, so freshly loaded custom attributes do not
					// count as changed.
					_customAttributes[i - 1] = _originalCustomAttributes[i - 1] = user.IsNull("customAttribute" + i) ? null : user["customAttribute" + i].ToString();
				}

				//#93363:  	Im Nutzerbereich die Zielgruppen zuordnen, alle ZG aufnehmen, nicht nur die 
				{
					// Both AddRange calls enumerate this query separately, so the target group
					// rows are fetched once for each list.
					var assignedTargetGroups = BOTargetGroup.SelectByUserID(_id, currentUser, true).AsEnumerable().Select(tgID => tgID.Field<int>("TargetGroupID"));
					_assignedTargetGroups.AddRange(assignedTargetGroups);
					_originalAssignedTargetGroups.AddRange(assignedTargetGroups);
				}

				//#93363: Zugriffsrechte für die Zielgruppen zuordnen
				{
					var managerForTargetGroups = BOTargetGroup.GetTargetGroupsSpecifically(UserID, 1, currentUser.MandantId, UserID).AsEnumerable().Select(tgm => tgm.Field<int>("id"));
					_managerForTargetGroups.AddRange(managerForTargetGroups);
					_originalManagerForTargetGroups.AddRange(managerForTargetGroups);
				}

				// Only the units the requesting user may see are loaded. The authorization
				// function widens this to all units.
				_organisationUnits.Clear();
				foreach (var unit in new BOUsersOrganisations().GetAssignedOrgUnitsByRequestor(_id,
					currentUser.UserId, currentUser.MandantId, currentUser.HasFunction(Function.FcnIsAuthorizedForAllOrgUnits)))
				{
					OrganisationUnits.Add(unit.Key, unit.Value);
                                    }
				// Marks the loaded state as unchanged. The external ids below are assigned to
				// fields directly, so they raise no change either.
				ResetChanges();

				_azureId = CommonHelper.GetGuidNullable(user["azureAD_id"]);
				_gutberatenId = user.IsNull("gutberaten_id") ? null : user["gutberaten_id"].ToString();
				_netucateId = user.IsNull("netucate_id") ? null : user["netucate_id"].ToString();
				_viteroId = CommonHelper.GetInt(user["vitero_id"]);
				return;
			}

			// Reached when no row was found, as for a new user. The user is placed as Employee in
			// the mandator's default organisation unit unless units were already set.
			if (OrganisationUnits.Count == 0)
			{
				OrganisationUnits = new Dictionary<Guid, OrganisationUnitPosition>
                {
                    { currentUser.Mandator.DefaultOrganisationUnit, OrganisationUnitPosition.Employee}
                };
            }
        }

		public string UserRoleName(AppUser currentUser)
		{
			// An existing user, or a role not above the current user's security level, is looked
			// up among the roles visible to the current user. Otherwise it is looked up with user
			// id 0. The result is the name whose id equals _role, or null if none matches.
			return BORole.Select(_id > -1 || _role <= currentUser.SecurityId ? currentUser.UserId : 0, currentUser.MandantId)
				.AsEnumerable()
				.Where(role => role.Field<int>("id") == _role)
				.Select(role => role.Field<string>("name"))
				.SingleOrDefault();
		}

		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			int? id;
			// Built from Language_Id, or from culture id 1031 when it is null. It is used only for
			// the language name passed to Import.
			CultureInfo culture = new CultureInfo(Language_Id ?? 1031);
			string clearTextPassword = null;
			string encryptedPassword = null;

			//clear text password for obfuscation and encrypted password if changed
			if (PasswordChanged)
			{
				clearTextPassword = _password;
				// Both values stay null when the password was not changed, so Import receives no
				// password.
				encryptedPassword = PasswordAlreadyEncrypted
					? _password //if already encrypted, use _password as encryptedPassword,
					: Cryptor.OneWayEncription(_password); //otherwise do the encryption
			}

			if (Mandator_Id == Guid.Empty)
			{
				Mandator_Id = currentUser.MandantId;
			}

			// Import creates or updates the main user row. For a new user it returns the id
			// through the out parameter. The language argument is the numeric Language_Id as text,
			// or the culture's three-letter name, for an existing user, and the mandator's default
			// language name for a new one.
			BOUser.Import(_logon
				, clearTextPassword
				, out id
				, _firstName
				, _lastName
				, _title
				, _division
				, null
				, null
				, _id != -1
					? Language_Id.HasValue ? Language_Id.Value.ToString() : culture.ThreeLetterWindowsLanguageName
					: new CultureInfo(currentUser.Mandator.DefaultLanguageId).ThreeLetterWindowsLanguageName
				, UserRoleName(currentUser)
				, _company
				, Mandator_Id
				, currentUser.UserId
				, _id != -1 ? (int?)_id : null
				, _blocked
				, encryptedPassword
				, _area
				, _birthday
				, (int)_gender
				, _teamsLink
				, _instanceLink
				, _internal_id
				, _external_id
				, _region
                , _userStatus
				, _userStatusStart
                , _has_importer_id == false
				, _isQualifiedTrainer
				, _sso_id);

			// A new user whose Import returned no id stops here, and none of the dependent records
			// below are written.
			if (_id == -1)
			{
				if (id != null)
				{
					// Setting UserID also calls ChangeDetected, and _id now equals the new id for
					// all later calls in this method.
					UserID = id.Value;
				}
				else
				{
					return; //An error occured
				}
			}

			BOUser.SetUserAccountExpiry(UserID, _expiresOn);

			BOUser.ChangeWithHistory(UserID, _office);

			if (currentUser.Mandator.UseExtendedUserData)
			{
				// A missing seminar id is written as Guid.Empty.
				BOUser.UpdateExtendedUserData(UserID, _firstTalnoniaSeminar_id ?? Guid.Empty, _currentTalnoniaSeminar_id ?? Guid.Empty);
			}

			if (currentUser.HasFunction(Function.FcnAssignRoles2Users))
			{
				// The role is written only when the current user has the function to assign roles.
				// Otherwise the role is left as it is.
				BOUser.AssignRole(UserID, _role);
			}

			//-------- ADRESSEN --------
			BusinessContact.UserId = UserID;
			PrivateContact.UserId = UserID;
			GDVAttributes.UserId = UserID;
			BusinessContact.SaveDataToDatabase(currentUser);
			PrivateContact.SaveDataToDatabase(currentUser);
			GDVAttributes.SaveDataToDatabase(currentUser);
            //-------- ADRESSEN --------

			// Speichern der institutionsspezifischen Nutzerdaten
			if (currentUser.Mandator.UseCustomExtendedUserData > 0)
			{
				// All 40 slots are written, null ones included, even though validation only checks
				// the first UseCustomExtendedUserData of them.
				Dictionary<String, String> props = new Dictionary<string, string>();
				for (int i = 1; i <= 40; i++)
				{
					props.Add("customAttribute" + i, _customAttributes[i - 1]);
				}
				BOUser.SaveExtendedUserProperty(UserID, props, currentUser.Mandator.Id, null);
			}

			BOUser.SaveUserExternalReferences(UserID,
				_azureId,
				_gutberatenId,
				_netucateId,
				_viteroId);

			//#93363:  	Im Nutzerbereich die Zielgruppen zuordnen
			List<int> removeFromTargetGroups = _originalAssignedTargetGroups.Except(_assignedTargetGroups).ToList();
			// Receives the full current list plus the groups that were dropped since the load.
			// Example: original {1,2} and current {2,3} give removals {1}.
			BOUser.ReassignZielgruppen(UserID, _assignedTargetGroups, removeFromTargetGroups, TgAssignmentType, currentUser.UserId);
			//#Targetgroup raus entfernen
			removeFromTargetGroups = _originalManagerForTargetGroups.Except(_managerForTargetGroups).ToList();
			// Dropped manager rights are removed first, then every current one is applied again,
			// including those that already existed.
			foreach (int targetgroupToRemove in removeFromTargetGroups)
			{
				BOTargetGroup.RemoveAuthorizedUserFromTargetGroup(UserID, targetgroupToRemove);
			}

			//#TargetGroup zuordnen
			foreach (int targetgroupsAssigned in _managerForTargetGroups)
			{
				BOTargetGroup.ApplyAuthorizedUserToTargetGroup(UserID, targetgroupsAssigned);
			}

			//-- Organisationseinheiten --
			//speichern der Vorgesetzenrollen falls die Funktion bei den Nutzerdaten eingestellt wird
			if (currentUser.Mandator.UserManagementSupportsBossHierarchy)
			{
				//update aus nutzerseite
				foreach (KeyValuePair<string, bool> key in _organisationRoles)
				{
					// Each key must be a Guid string, because new Guid throws a FormatException
					// otherwise.
					BOOrganisationRoles.Instance.UpdateUserHasOrganisationRole(UserID, key.Value, new Guid(key.Key));
				}

				//updates von anderen nutzerseiten
				foreach (DataRow row in _bossesForNewUser.Rows)
				{
					// The user_id cell holds "userId;roleGuid". The part before ';' is parsed as
					// the other user's int id, and the part after it as the organisation role.
					string[] listofstr = row["user_id"].ToString().Split(';');
					int userid = int.Parse(listofstr[0].ToString());
					Guid org_role_id = CommonHelper.GetGuid(listofstr[1]);

					BOOrganisationRoles.Instance.UpdateUserHasOrganisationRoleFor(userid, true, org_role_id, UserID);
				}
                // Emptied so the same boss rows are not applied again on a later save.
                _bossesForNewUser.Clear();
			}
			// Uses _id, which already holds the new id for a freshly inserted user.
			new BOUsersOrganisations().AssignOrgUnitsToUser(_id, OrganisationUnits, currentUser.UserId, currentUser.MandantId, currentUser.HasFunction(Function.FcnIsAuthorizedForAllOrgUnits), true);

			// trainer id holen falls welche vorhanden sind, dann diese updaten falls notwendig
			var veldabexSettings = new Veldabex.BizObjects.Configuration.VeldabexSettings(name => UserMandator.GetSetting(name));
			// Existing trainings are updated only when TeamsLink changed since the last reset, the
			// mandator setting allows it and the user is a trainer.
			if (_teamsLinkChanged &&
				veldabexSettings.AdminTool.DefaultValues.TrainerTeamsLinkEnabled
				&& BOUser.IsUserTrainer(UserID) == BOUser.UserTrainerStatus.IsTrainer)
			{
				var trainerId = BOTrainers.GetInternalTrainer(UserID, currentUser.Mandator.Id);
				// Guid.Empty means no internal trainer record exists, so nothing is updated.
				if (trainerId != Guid.Empty)
				{
					BOTraining.UpdateTrainingExternalLinkByTrainerTeamslink(trainerId, _teamsLink);
				}
			}
		}

		#region IValidatableObject

		public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			List<ValidationResult> results = new List<ValidationResult>();
			// A "validatedProps" list in the context limits validation. When it is present, only
			// the logon check, the password check (if "Password" is listed) and the InternalID
			// uniqueness check run.
			List<string> validatedProps = validationContext != null && validationContext.Items.ContainsKey("validatedProps") ? (List<string>)validationContext.Items["validatedProps"] : null;
			// Any exception from the checks below becomes one more ValidationResult, added to the
			// results collected so far.
			try
			{
				if (string.IsNullOrEmpty(Logon))
				{
					results.Add(new ValidationResult(UserMandator.ResourceString("NewUserLogonMustNotBeEmpty"), new[] { UserMandator.ResourceString("AdminTool.General.Caption.User.LoginName") }));
				}

				if (validatedProps == null || validatedProps.Contains("Password"))
				{
					results.AddRange(ValidatePassword());
				}

				// Uniqueness is checked against the mandator's other users; passing UserID lets
				// the user's own row match without counting as a duplicate.
				if (!string.IsNullOrEmpty(InternalID)
					&& !BOUser.IsUserAttributeUnique("employeeId", InternalID, UserMandator.Id, UserID))
				{
					// MartikelNr ist nicht eindeutig
					var propname = UserMandator.ResourceString("AdminTool.Teilnehmer.Label.Martikelnummer");
					results.Add(new ValidationResult(string.Format(UserMandator.ResourceString("AdminTool.General.Message.NonUniqueXFormat"), propname), new List<string>{ propname }));
				}

				if (validatedProps == null && !string.IsNullOrEmpty(ExternalID)
					&& !BOUser.IsUserAttributeUnique("registernumber", ExternalID, UserMandator.Id, UserID))
				{
					// Die externe ID ist nicht mehr eindeutig
					var propname = UserMandator.ResourceString("AdminTool.General.Caption.User.ExternalID");
					results.Add(new ValidationResult(string.Format(UserMandator.ResourceString("AdminTool.General.Message.NonUniqueXFormat"), propname), new List<string> { propname }));
				}

				if (validatedProps == null && !string.IsNullOrEmpty(SsoID)
					&& !BOUser.IsUserAttributeUnique("ssoId", SsoID, UserMandator.Id, UserID))
				{
					// Die Sso ID ist nicht mehr eindeutig
					var propname = UserMandator.ResourceString("AdminTool.General.Caption.User.SsoID");
					results.Add(new ValidationResult(string.Format(UserMandator.ResourceString("AdminTool.General.Message.NonUniqueXFormat"), propname), new List<string> { propname }));
				}

				if (validatedProps == null && UserMandator.UseCustomExtendedUserData > 0)
				{
					// Only the first UseCustomExtendedUserData attributes are validated, with the
					// 1-based index used by ValidateCustomAttribute.
					for (int i = 1; i <= UserMandator.UseCustomExtendedUserData; i++)
					{
						results.AddRange(ValidateCustomAttribute(i, UserMandator));
					}
				}
			}
			catch (ValidationException vex)
			{
				results.Add(new ValidationResult(vex.ValidationResult.ErrorMessage, vex.ValidationResult.MemberNames));
			}
			catch (Exception ex)
			{
				results.Add(new ValidationResult(ex.Message));
			}

			return results;
		}

		/// <summary>
		/// index is 1-based. It picks the slot in CustomAttributes and the mandator's per-attribute
		/// settings, all read at index minus one. int.Parse throws on a minimum length that is not
		/// numeric, and Validate turns that into a result.
		/// </summary>
		public IEnumerable<ValidationResult> ValidateCustomAttribute(int index, Mandator mandator)
		{
			List<ValidationResult> results = new List<ValidationResult>();
			string value = CustomAttributes[index - 1];
			int minlength = int.Parse(mandator.CustomExtendedUserDataMinLength[index - 1]);
			bool isNumeric = ("1".Equals(mandator.CustomExtendedUserDataIsNumeric[index - 1]));
			bool isDate = ("1".Equals(mandator.CustomExtendedUserDataIsDate[index - 1]));
			// custom attribute required?
			if (mandator.CustomExtendedUserDataIsRequired[index - 1] == "1"
					&& "1".Equals(mandator.CustomExtendedUserDataIsEditable[index - 1])
					&& "1".Equals(mandator.CustomExtendedUserDataIsVisible[index - 1])
					&& string.IsNullOrEmpty(CustomAttributes[index - 1]))
			{
				results.Add(new ValidationResult(
					mandator.ResourceString("AdminNutzerNutzerEdit.CustomAttribute.Validate.Required." + index.ToString()),
					new[] { mandator.ResourceString(string.Format("AdminNutzerNutzerEdit.CustomAttribute.Label.{0}", index)) }));
			}
			// custom attribute format conforms to requirements?
			bool formatOk = true;
			// A null value skips all format checks, so formatOk stays true.
			if (value != null)
			{
				// Leading and trailing spaces do not count toward the minimum length. The numeric
				// branch below can only clear formatOk, so a value that is too short stays
				// invalid.
				formatOk = (value.Trim().Length >= minlength);
				if (isNumeric)
				{
					// no empty spaces in value
					if (value.Contains(" "))
					{
						// An inner space fails even if the rest is numeric. Example: "12 3" fails,
						// while "007" passes.
						formatOk = false;
					}
					else
					{
						// must be parseable as number
						try
						{
							// The value must fit an int. Example: "3000000000" throws
							// OverflowException and fails.
							int.Parse(value);
						}
						catch
						{
							formatOk = false;
						}
					}
				}
                else if(isDate && value.ToString().Length > 0)
				{
					// The date result replaces the length result, so a parseable date passes
					// whatever the minimum length.
					formatOk = CommonHelper.GetDate(value).HasValue;
				}
			}
			if (!formatOk)
			{
				results.Add(new ValidationResult(
					mandator.ResourceString("AdminNutzerNutzerEdit.CustomAttribute.Validate.Custom." + index.ToString()),
					new[] { mandator.ResourceString(string.Format("AdminNutzerNutzerEdit.CustomAttribute.Label.{0}", index)) }));
			}

			return results;
		}

		public IEnumerable<ValidationResult> ValidatePassword()
		{
			List<ValidationResult> results = new List<ValidationResult>();
			// Runs only when the password was set through the setter. A loaded, masked password is
			// never checked.
			if (PasswordChanged)
			{
				var checker = new PasswordChecker(PasswordSettings);
				// The user id is passed along with the password so the checker can apply the
				// mandator's history rule for this user.
				var checkResult = checker.CheckPassword(UserID, Password);
				if (checkResult != PasswordCheck.PASSWORD_ACCEPTED)
				{
					// Messages use the user's language when set, otherwise the mandator's fallback
					// language.
					Func<string, string> resString = s => UserMandator.ResourceString(_language_id ?? UserMandator.FallbackLanguage, s);
					results.Add(new ValidationResult(
						PasswordManager.GetPasswordErrorString(PasswordSettings, checkResult, resString),
						new[] { resString("NutzerNutzerEditPasswort") }));
				}
			}
			return results;
		}

		/// <summary>
		/// Builds a result from two resource keys: the message and the name of the affected
		/// control.
		/// </summary>
		protected ValidationResult InvalidResult(string errorMessageResourceKey, string controlNameResourceKey, Mandator mandator)
		{
			return new ValidationResult(mandator.ResourceString(errorMessageResourceKey), new[] { mandator.ResourceString(controlNameResourceKey) });
		}

		#endregion IValidatableObject
	}
}
