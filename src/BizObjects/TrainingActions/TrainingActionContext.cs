using System;
using Veldabex.DataAccess;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Veldabex.BizObjects.TrainingActions.Actions;
using WELRODOR.Utils;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
	/// <summary>
	/// Specifies the context for an executing TrainingAction. This is an encapsulation of 'external' data needed for sending phrases
	/// relevant for each supported action, such as training title and a list of users.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class TrainingActionContext : ITrainingActionContext, ICoordinatedMailContext, ITrainingContext, IUrlRootContext, ITrainingParticipantsListContext
	{
		private string _reason = string.Empty;
		public string Reason
		{
			get { return _reason; }
			set { _reason = value; }
		}

		private string _expectations = string.Empty;
		public string Expectations
		{
			get { return _expectations; }
			set { _expectations = value; }
		}

		private BOTraining.OvernightOption _overnightOption = BOTraining.OvernightOption.NotSpecified;
		public BOTraining.OvernightOption OvernightOption
		{
			get { return _overnightOption; }
			set { _overnightOption = value; }
		}

		/// <summary>
		/// The retriever runs on the first read of SelectedUsersTable, not in the constructor, and
		/// its result is cached for the lifetime of this context. If the retriever throws, Lazy
		/// caches that exception and rethrows it on every later read.
		/// </summary>
		private readonly System.Lazy<DataTable> _selectedUsersTable;

		/// <summary>
		/// The users for which the TrainingAction shall be executed.
		/// </summary>
		public DataTable SelectedUsersTable { get { return _selectedUsersTable.Value; } }

		/// <summary>
		/// The users for which the TrainingAction shall be executed.
		/// </summary>
		public List<int> SelectedUsersIds
		{
			get
			{
				List<int> lstIds = new List<int>();
				if (SelectedUsersTable != null && SelectedUsersTable.Rows.Count > 0)
				{
					// Rows must carry a non-null user_id, because Field<int> throws on DBNull. A
					// null or empty table yields an empty list.
					lstIds = SelectedUsersTable.AsEnumerable().Select(row => row.Field<int>("user_id")).ToList();
				}
				return lstIds;
			}

		}

		private List<MailRecipient> _selectedUsers;
		/// <summary>
		/// The users for which the TrainingAction shall be executed.
		/// </summary>
		public List<MailRecipient> SelectedUsers
		{
			get
			{
				// The list is rebuilt only when it is missing or the row count differs from the
				// table. Edits to values in existing rows, with the count unchanged, are not
				// picked up.
				if (_selectedUsers == null || (SelectedUsersTable != null && _selectedUsers.Count != SelectedUsersTable.Rows.Count))
				{
					_selectedUsers = new List<MailRecipient>();
					if (SelectedUsersTable != null)
					{
						foreach (DataRow row in SelectedUsersTable.Rows)
						{
							MailRecipient recipient = new MailRecipient();
							recipient.UserId = (int)DbUtil.GetColumnValue<int>(row, "user_id", 0);
							recipient.Email = DbUtil.GetColumnValue<string>(row, "email");
							// A row without a statusCode maps to S00_ANY.
							recipient.BookingStatus = CommonHelper.ParseEnum<BOTraining.BookingStatus>(DbUtil.GetColumnValue<string>(row, "statusCode", BOTraining.BookingStatus.S00_ANY.ToString()), true);
							recipient.CertificateId = (Guid?)DbUtil.GetColumnValue<Guid?>(row, "certificate_id");
							recipient.FirstName = DbUtil.GetColumnValue<string>(row, "firstname");
							recipient.LastName = DbUtil.GetColumnValue<string>(row, "lastname");
							recipient.Logon = DbUtil.GetColumnValue<string>(row, "logon");
							recipient.LanguageId = (int)DbUtil.GetColumnValue<int>(row, "language_id", 0);
							// A missing mandator_id becomes Guid.Empty rather than null.
							recipient.MandatorId = (Guid)DbUtil.GetColumnValue<Guid>(row, "mandator_id", default(Guid));
							recipient.BookingOrganisationUnit_id = (Guid?)DbUtil.GetColumnValue<Guid?>(row, "bookingOrganisationUnit_id", default(Guid?));
							recipient.Phone = DbUtil.GetColumnValue<string>(row, "phone");
							_selectedUsers.Add(recipient);
						}
					}
				}

				return _selectedUsers;
			}
		}

		private System.Collections.Generic.Dictionary<int, DateTime?> _usersStatusDate;
		/// <summary>
		/// Contains the date when the user was checked for a status date
		/// </summary>
		public System.Collections.Generic.Dictionary<int, DateTime?> UsersStatusDate
		{
			get
			{
				// The constructor may store a null usersStatusDate, so this getter creates the
				// dictionary on demand and never returns null.
				if (_usersStatusDate == null)
					_usersStatusDate = new Dictionary<int, DateTime?>();

				return _usersStatusDate;
			}
		}

		private bool _skipNotification = false;
		/// <summary>
		/// Allows to set if a notification can be sent when checking
		/// </summary>
		public bool SkipNotification
		{
			get { return this._skipNotification; }
			set { this._skipNotification = value; }
		}

		private string _urlRoot;
		public string UrlRoot
		{
			get { return _urlRoot; }
			set { _urlRoot = value; }
		}

		private bool _noCreditpoints;
		public bool NoCreditpoints
		{
			get { return _noCreditpoints; }
			set { _noCreditpoints = value; }
		}

		private int? _educationTime;
		public int? EducationTime
		{
			get { return _educationTime; }
			set { _educationTime = value; }
		}

		/// <summary>
		/// The reference never changes, so callers fill the session codes in place.
		/// </summary>
		private readonly Dictionary<int, string> _virtualClassroomSessionCodes = new Dictionary<int, string>();
		public Dictionary<int, string> VirtualClassroomSessionCodes
		{
			get { return _virtualClassroomSessionCodes; }
		}

		private readonly int _executingUserId;
		/// <summary>
		/// The user who initiates the TrainingAction.
		/// </summary>
		public int ExecutingUserId { get { return _executingUserId; } }

		private readonly string _executingUserLogon;
		/// <summary>
		/// Contains the name of the user who initiates the TrainingAction.
		/// </summary>
		public string ExecutingUserLogon
		{
			get
			{
				return _executingUserLogon;
			}
		}

		private Guid _mandatorId;
		/// <summary>
		/// The mandator.
		/// </summary>
		public Guid MandatorId
		{
			get
			{
				return _mandatorId;
			}
		}

		private Guid? _attachmentFileIDParticipantsList;
		public Guid? AttachmentFileIDParticipantsList
		{
			get { return _attachmentFileIDParticipantsList; }
			set { _attachmentFileIDParticipantsList = value; }
		}

		private readonly List<TrainingActionBase> _existingTrainingActions;
		private readonly Dictionary<BOTrainingAction.ActionType, TrainingActionBase> _existingTrainingActionsByType;

		private Guid _itemId;
		/// <summary>
		/// The Id of the resource that should be affected by this action.
		/// </summary>
		public Guid ItemId { get { return _itemId; } }

		private Guid? _moduleId;
		/// <summary>
		/// The Id of the module that should be affected by this action.
		/// </summary>
		public Guid? ModuleId { get { return _moduleId; } }

		private TrainingActionContextData _trainingData;
		/// <summary>
		/// The training data.
		/// </summary>
		public TrainingActionContextData TrainingData
		{
			get
			{
				// A context built without training data loads it here by ItemId on first access.
				if (_trainingData == null)
				{
					// Data loaded here does not feed the OrganizerId fallback, which only runs in
					// the constructor.
					_trainingData = BOTraining.GetTrainingDataForActionContext(this.ItemId).Value;
				}
				return _trainingData;
			}
			private set
			{
				_trainingData = value;
			}
		}

		public Veldabex.Core.DTO.UserBasicDetails AffectedUserDetails { get; set; }

		private DateTime? _dateToSend;
		public DateTime? DateToSend
		{
			get { return _dateToSend; }
		}

		private Guid? _trainingId;
		public Guid? TrainingId
		{
			get { return _trainingId; }
		}

		private Guid? _organizerId;
		public Guid? OrganizerId
		{
			get
			{
				return _organizerId;
			}
		}

		public int? AlternateManagerId { get; set; }

		private BOTraining.HybridParticipation? _hybridParticipation;
		public BOTraining.HybridParticipation? HybridParticipation
		{
			get { return _hybridParticipation; }
			set { _hybridParticipation = value; }
		}

		public TrainingActionContext(Guid itemId, Func<DataTable> selectedUsersRetriever, int executingUserId, string executingUserLogon, Guid mandatorId, TrainingActionContextData trainingData = null, Guid? organisationUnitId = null, DateTime? dateToSend = null, Guid? trainingId = null, Guid? organizerId = null, Guid? moduleId = null, Dictionary<int, DateTime?> usersStatusDate = null)
		{
			_itemId = itemId;
			_moduleId = moduleId;
			// The retriever is only wrapped here and not invoked.
			_selectedUsersTable = new Lazy<DataTable>(selectedUsersRetriever);
			_executingUserId = executingUserId;
			_executingUserLogon = executingUserLogon;
			_mandatorId = mandatorId;

			_trainingData = trainingData;

			// The actions are constructed with this before DateToSend, TrainingId, OrganizerId and
			// the status dates are assigned, so their constructors see those as unset.
			// ToDictionary throws if two actions report the same ActionType.
			_existingTrainingActions = GetTrainingActions();
			_existingTrainingActionsByType = _existingTrainingActions.ToDictionary(k => k.ActionType);

			_dateToSend = dateToSend;
			_trainingId = trainingId;
			_organizerId = organizerId;

			if(_trainingData != null)
			{
				// An explicit organizerId argument takes precedence over the one in the training
				// data.
				if(_trainingData.OrganizerId != null && !_organizerId.HasValue)
				{
					_organizerId = _trainingData.OrganizerId;
				}
			}
			_usersStatusDate = usersStatusDate;
		}

		/// <summary>
		/// Gets an initialisation object with all available training actions.
		/// These are resolved based on current settings of properties in the TrainingActionContext.
		/// The list is used to initialise the _existingTrainingActions member.
		/// </summary>
		/// <returns></returns>
		private List<TrainingActionBase> GetTrainingActions()
		{
			// The order of this list is the order in which AvailableTrainingActions returns the
			// actions.
			return new List<TrainingActionBase>
            {
                new TrainingActionAdminPutUserOnWaitlist(this),
				new TrainingActionCancelMicrotrainingParticipation(this),
                new TrainingActionAdminDeleteUserFromWaitingList(this),
                new TrainingActionUserDeleteSelfFromWaitingList(this),
                new TrainingActionUserCancelSelfBooking(this),
                new TrainingActionUserSelfBooking(this),
                new TrainingActionUserPutSelfOnWaitlist(this),
                new TrainingActionAdminParticipated(this),
                new TrainingActionUserConfirmInvitation(this),
                new TrainingActionAdminBooking(this),
                new TrainingActionAdminCancelBooking(this),
                new TrainingActionAdminWasPresent(this),
                new TrainingActionUserResetCancelStatus(this),
                new TrainingActionAdminResetCancelStatus(this),
                new TrainingActionUserParticipationTypeChange(this),
            };
		}

		/// <summary>
		/// Gets the list of the available training actions for this context, ie. the actions for which the CanExecute condition is met.
		/// </summary>
		public List<TrainingActionBase> AvailableTrainingActions
		{
			get
			{
				var lstResult = new List<TrainingActionBase>();
				foreach (TrainingActionBase action in _existingTrainingActions)
				{
					// CanExecute is evaluated on every read of this property and is not cached.
					if (action.CanExecute)
						lstResult.Add(action);
				}
				return lstResult;
			}
		}

		/// <summary>
		/// Gets the list of the existing training actions in this context, regardless of the status condition.
		/// </summary>
		public List<TrainingActionBase> ExistingTrainigActions
		{
			get { return _existingTrainingActions; }
		}

		/// <summary>
		/// Returns the specified TrainingAction if it is among the available actions in this TrainingActionContext (ie. the CanExecute condition is met).
		/// This may include actions which are not consistent with the current user role.
		/// </summary>
		/// <param name="actionType"></param>
		/// <returns></returns>
		public TrainingActionBase TrainingActionByActionType(BOTrainingAction.ActionType actionType)
		{
			TrainingActionBase result;
			// Returns null both for an unregistered type and for one whose CanExecute is false.
			if (_existingTrainingActionsByType.TryGetValue(actionType, out result) && result.CanExecute)
			{
				return result;
			}
			else
				return null;
		}

		/// <summary>
		/// Returns the specified TrainingAction if it is among the existing actions in this TrainingActionContext - regardless of the execution condition and the user role.
		/// </summary>
		/// <param name="actionType"></param>
		/// <returns>True is found</returns>
		public bool TrainingActionAvailable(BOTrainingAction.ActionType actionType)
		{
			TrainingActionBase result;
			// Only checks registration; CanExecute is not consulted.
			if (_existingTrainingActionsByType.TryGetValue(actionType, out result))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Looks up a resource in a specific language among resources from the mandator in this context.
		/// First checks among Mandator specific resources. They take presedence over global resources.
		/// If not found, the global resources are searched.
		/// If still not found, the id itself is returned as the result.
		/// </summary>
		/// <param name="languageId">Resource language id</param>
		/// <param name="resourceKey">Resource key</param>
		/// <returns></returns>
		public string ResourceLookup(int languageId, string resourceKey)
		{
			// The mandator is fetched once per instance. Because the field is not serialized, it
			// is fetched again after deserialization.
			if (_mandator == null)
			{
				_mandator = BOMandator.GetMandator(this.MandatorId);
			}
			return _mandator.ResourceString(languageId, resourceKey);
		}

		[NonSerialized]
		private Mandator _mandator;
	}
}
