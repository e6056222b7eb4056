/*
 * Edits a training title in the admin tool and saves it. The class extends ItemModel and adds
 * training-specific fields, each with a setter that calls ChangeDetected when the value changes.
 * LoadDataFromDatabase fills these fields from one title row and from related tables, and keeps
 * snapshots of the main foci and the original global right. SaveDataToDatabase either creates or
 * changes the title, then writes the related data. That data covers mandators, main foci,
 * subjects, recertification target-group exclusions and OU permissions, including removing OU
 * permissions from upcoming events. Save wraps the base save and sends a creation mail for new
 * titles only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.Core;
using Veldabex.Core.Enums;
using static Veldabex.BizObjects.BOTraining;
using System.Data;
using Veldabex.BizObjects.Authorization;
using System.Drawing;
using System.Collections;
using Veldabex.DataAccess;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TrainingTitleModel : ItemModel, IDistributableAuthorization
	{
		private Color _calendarColor = Color.Empty;
		/// <summary>
		/// Mandators the title is assigned to; filled during load and extended on create, never
		/// replaced, so callers change it through the getter.
		/// </summary>
		private List<Guid> _assignedMandators = new List<Guid>();
		private List<Guid> _mainFocusIds = new List<Guid>();
		/// <summary>
		/// Snapshot of the main focus ids as loaded, used by HasChanged and by the add/remove diff
		/// in SaveDataToDatabase.
		/// </summary>
		private List<Guid> _originalMainFocusIds = new List<Guid>();
		private List<Guid> _subjectIds = new List<Guid>();
		private Guid _mandatorId;

		private WorkflowType _currentWorkflow;

		private string _contents;
		private bool _isWaitingListAutomaticallyAdvanced;
		private string _target;
		private string _approach;
		private string _participants;
		private string _participantCount;
		private string _duration;
		private int? _durationMinutes;
		private string _trainers;
		private string _oldCosts;
		private Guid? _feedbackId;
		private int? _endFeedbackReminderMonths;
		private EventType? _typeId;
		private string _mailAddresses;
		private string _department;
		private string _area;
		private bool _onlyQualifiedTrainersAllowed;
		private Guid? _eventFeedbackId;
		private int? _eventFeedbackStartWeeks;
		private int? _eventFeedbackRepeatWeeks;
		private int? _eventFeedbackEndMonths;
		private string _documentTitle;
		private bool _isArchived;
		private Guid _invitationMailTemplateId;
		private Guid? _protocolTypeId;
		private int? _protocolTypeVersion;
		private int? _maxEventDurationDays;
		private string _objective;
		private bool _allowReservation;
		/// <summary>
		/// Global right the item had before SetAuthorizationOfDistributedItem replaced it; null
		/// unless that method ran.
		/// </summary>
		private Right? OriginalGlobalRight;

		public override bool HasChanged
		{
			get
			{
				// MainFocusIds is usually changed in place, which its setter cannot see because
				// the setter only compares references, so the list is compared element by element
				// and in order with the loaded snapshot.
				return base.HasChanged || !_originalMainFocusIds.SequenceEqual(MainFocusIds);
			}
		}

		[NotViewEquatable]
		public Guid MandatorId
		{
			get { return _mandatorId; }
			set
			{
				if (_mandatorId != value)
				{
					ChangeDetected();
					_mandatorId = value;
				}
			}
		}

		[NotViewEquatable]
		public WorkflowType CurrentWorkflow
		{
			get { return _currentWorkflow; }
			set
			{
				if (_currentWorkflow != value)
				{
					ChangeDetected();
					_currentWorkflow = value;
				}
			}
		}

		public string Contents
		{
			get { return _contents; }
			set
			{
				if (_contents != value)
				{
					ChangeDetected();
					_contents = value;
				}
			}
		}

		public bool IsWaitingListAutomaticallyAdvanced
		{
			get => _isWaitingListAutomaticallyAdvanced;
			set
			{
				// The value TrackChange returns is what gets stored, so the field ends up with
				// whatever it hands back for the new and old values.
				_isWaitingListAutomaticallyAdvanced = TrackChange(value, _isWaitingListAutomaticallyAdvanced);
			}
		}

		public string Target
		{
			get { return _target; }
			set
			{
				if (_target != value)
				{
					ChangeDetected();
					_target = value;
				}
			}
		}

		public string Approach
		{
			get { return _approach; }
			set
			{
				if (_approach != value)
				{
					ChangeDetected();
					_approach = value;
				}
			}
		}

		public string Participants
		{
			get { return _participants; }
			set
			{
				if (_participants != value)
				{
					ChangeDetected();
					_participants = value;
				}
			}
		}

		public string ParticipantCount
		{
			get { return _participantCount; }
			set
			{
				if (_participantCount != value)
				{
					ChangeDetected();
					_participantCount = value;
				}
			}
		}

		public string Duration
		{
			get { return _duration; }
			set
			{
				if (_duration != value)
				{
					ChangeDetected();
					_duration = value;
				}
			}
		}

		public int? DurationMinutes
		{
			get { return _durationMinutes; }
			set
			{
				if (_durationMinutes != value)
				{
					ChangeDetected();
					_durationMinutes = value;
				}
			}
		}

		public string Trainers
		{
			get { return _trainers; }
			set
			{
				if (_trainers != value)
				{
					ChangeDetected();
					_trainers = value;
				}
			}
		}

		public string OldCosts
		{
			// Read-only; only LoadDataFromDatabase writes the backing field, and it does so
			// directly, without change detection.
			get { return _oldCosts; }
		}

		public Guid? FeedbackId
		{
			get { return _feedbackId; }
			set
			{
				if (_feedbackId != value)
				{
					ChangeDetected();
					_feedbackId = value;
				}
			}
		}

		public int? EndFeedbackReminderMonths
		{
			get { return _endFeedbackReminderMonths; }
			set
			{
				// Unlike most setters here, the value is assigned even when it is unchanged; only
				// the ChangeDetected call depends on the comparison.
				if (_endFeedbackReminderMonths != value) ChangeDetected();
				_endFeedbackReminderMonths = value;
			}
		}

		public EventType? TypeId
		{
			get
			{
				return _typeId;
			}
			set
			{
				if (_typeId != value)
				{
					ChangeDetected();
					_typeId = value;
				}
			}
		}

		public string MailAddresses
		{
			get { return _mailAddresses; }
			set
			{
				if (_mailAddresses != value)
				{
					ChangeDetected();
					_mailAddresses = value;
				}
			}
		}

		public string Department
		{
			get { return _department; }
			set
			{
				if (_department != value)
				{
					ChangeDetected();
					_department = value;
				}
			}
		}

		public string Area
		{
			get { return _area; }
			set
			{
				if (_area != value)
				{
					ChangeDetected();
					_area = value;
				}
			}
		}

		/// <summary>
		/// Area holds two parts separated by ';', and the first is compared with "1". For example
		/// "1;0" gives true here and false for AreaShowCatalog.
		/// </summary>
		public bool AreaShowCurriculum
		{
			get
			{
				// A Push workflow always shows the title in the curriculum, regardless of Area.
				if (CurrentWorkflow == WorkflowType.Push)
				{
					return true;
				}
				else if (Area == null)
				{
					return false;
				}
				else
				{
					var parts = Area.Split(';');
					return parts[0].Equals("1");
				}
			}
		}

		/// <summary>
		/// Mirrors AreaShowCurriculum: a Push workflow is never in the catalog, a null Area means
		/// it is, and otherwise the second part decides, so a non-null Area must contain a ';'.
		/// </summary>
		public bool AreaShowCatalog
		{
			get
			{
				if (CurrentWorkflow == WorkflowType.Push)
				{
					return false;
				}
				else if (Area == null)
				{
					return true;
				}
				else
				{
					var parts = Area.Split(';');
					return parts[1].Equals("1");
				}
			}
		}

		public bool OnlyQualifiedTrainersAllowed
		{
			get
			{
				return _onlyQualifiedTrainersAllowed;
			}
			set
			{
				if (_onlyQualifiedTrainersAllowed != value)
				{
					_onlyQualifiedTrainersAllowed = value;

					ChangeDetected();
				}
			}
		}

		public Guid? EventFeedbackId
		{
			get
			{
				return _eventFeedbackId;
			}
			set
			{
				if (_eventFeedbackId != value)
				{
					ChangeDetected();
					_eventFeedbackId = value;
				}
			}
		}

		public int? EventFeedbackStartWeeks
		{
			get { return _eventFeedbackStartWeeks; }
			set
			{
				if (_eventFeedbackStartWeeks != value) ChangeDetected();
				_eventFeedbackStartWeeks = value;
			}
		}

		public int? EventFeedbackRepeatWeeks
		{
			get { return _eventFeedbackRepeatWeeks; }
			set
			{
				if (_eventFeedbackRepeatWeeks != value) ChangeDetected();
				_eventFeedbackRepeatWeeks = value;
			}
		}

		public int? EventFeedbackEndMonths
		{
			// A stored 0 is reported as null, so a loaded 0 reaches ChangeTitle as null.
			get { return _eventFeedbackEndMonths == 0 ? null : _eventFeedbackEndMonths; }
			set
			{
				if (_eventFeedbackEndMonths != value) ChangeDetected();
				_eventFeedbackEndMonths = value;
			}
		}



		[NotViewEquatable]
		public string DocumentTitle
		{
			get { return _documentTitle; }
			set
			{
				if (_documentTitle != value)
				{
					ChangeDetected();
					_documentTitle = value;
				}
			}
		}

		public bool IsArchived
		{
			get
			{
				return _isArchived;
			}
			set
			{
				if (_isArchived != value)
				{
					ChangeDetected();
					_isArchived = value;
				}
			}
		}

		public Color CalendarColor
		{
			get { return _calendarColor; }
			set
			{
				if (_calendarColor != value)
				{
					ChangeDetected();
					_calendarColor = value;
				}
			}
		}

		public List<Guid> AssignedMandators
		{
			get { return _assignedMandators; }
		}

		public Guid InvitationMailTemplateId
		{
			get
			{
				return _invitationMailTemplateId;
			}
			set
			{
				if (_invitationMailTemplateId != value)
				{
					ChangeDetected();
					_invitationMailTemplateId = value;
				}
			}
		}

		public Guid? ProtocolTypeId
		{
			get
			{
				return _protocolTypeId;
			}
			set
			{
				if (_protocolTypeId != value)
				{
					ChangeDetected();
					_protocolTypeId = value;
				}
			}
		}

		[NotViewEquatable]
		public int? ProtocolTypeVersion
		{
			get
			{
				return _protocolTypeVersion;
			}
			set
			{
				if (_protocolTypeVersion != value)
				{
					ChangeDetected();
					_protocolTypeVersion = value;
				}
			}
		}

		public List<Guid> MainFocusIds
		{
			get { return _mainFocusIds; }
			set
			{
				if (_mainFocusIds != value)
				{
					ChangeDetected();
					_mainFocusIds = value;
				}
			}
		}

		public List<Guid> SubjectIds
		{
			get { return _subjectIds; }
			set
			{
				if (_subjectIds != value)
				{
					ChangeDetected();
					_subjectIds = value;
				}
			}
		}

		public int? MaxEventDurationDays
		{
			get { return _maxEventDurationDays; }
			set
			{
				if (_maxEventDurationDays != value)
				{
					ChangeDetected();
					_maxEventDurationDays = value;
				}
			}
		}

		public string Objective
		{
			get { return _objective; }
			set
			{
				if (_objective != value)
				{
					ChangeDetected();
					_objective = value;
				}
			}
		}

		[NotViewEquatable]
		public Right DistributedGlobalRight
		{
			// A distributed title always exposes read access, whatever its stored authorization
			// says.
			get
			{
				return Right.read;
			}
		}

		[NotViewEquatable]
		public Dictionary<Guid, Right> DistributedOrganisationUnitsRights
		{
			// A new, empty dictionary on each call, so a distributed item is given no OU-specific
			// permissions.
			get
			{
				return new Dictionary<Guid, Right>();
			}
		}

		public bool AllowReservation
		{
			get { return _allowReservation; }
			set
			{
				if (_allowReservation != value)
				{
					ChangeDetected();
					_allowReservation = value;
				}
			}
		}

		/// <summary>
		/// Swaps in the distributed rights and remembers the original global right, so the update
		/// path in SaveDataToDatabase can write the original right back instead of read.
		/// </summary>
		public void SetAuthorizationOfDistributedItem()
		{
			OriginalGlobalRight = Authorization.Global;
			Authorization.Global = DistributedGlobalRight;
			Authorization.OrganisationUnitsPermissions = DistributedOrganisationUnitsRights;
		}

		public TrainingTitleModel()
		{
			ItemType = ItemType.TrainingTitle;
		}
		public TrainingTitleModel(int version)
			: base(version)
		{
			ItemType = ItemType.TrainingTitle;
		}

		protected override void LoadDataFromDatabase(AppUser currentUser)
		{
			base.LoadDataFromDatabase(currentUser);

			// A model without an Id is new, so only the base data is loaded.
			if (Id != null)
			{
				DataRow row = BOTraining.SelectTitle(Id.Value, Version);

				MandatorId = (Guid)row["mandator_id"];
				_createdByMandator = MandatorId;
				// In multi-mandator setups, a title owned by another mandator is shown with
				// distributed rights only.
				if (currentUser.Mandator.TrainingsMultiMandator && MandatorId != currentUser.Mandator.Id)
				{
					SetAuthorizationOfDistributedItem();
				}

				Contents = row["contents"].ToString();
				Target = row["target"].ToString();
				IsWaitingListAutomaticallyAdvanced = CommonHelper.GetBool(row["isWaitingListAutomaticallyAdvanced"], false);
				Approach = row["approach"].ToString();
				Participants = row["participants"].ToString();
				ParticipantCount = row["participantCount"].ToString();
				Duration = row["duration"].ToString();
				DurationMinutes = CommonHelper.GetInt(row["durationMinutes"]);
				Trainers = row["trainers"].ToString();
				_oldCosts = row["oldCosts"].ToString();
				Objective = row["objective"].ToString();

				EndFeedbackReminderMonths = CommonHelper.GetInt(row["endFeedbackReminderMonths"]);

				EventFeedbackId = CommonHelper.GetGuidNullable(row["eventFeedback_id"]);
				EventFeedbackStartWeeks = CommonHelper.GetInt(row["eventFeedbackStartWeeks"]);
				EventFeedbackRepeatWeeks = CommonHelper.GetInt(row["eventFeedbackRepeatWeeks"]);
				EventFeedbackEndMonths = CommonHelper.GetInt(row["eventFeedbackEndMonths"]);

				if (row["test_id"] is DBNull)
				{
					FeedbackId = null;
				}
				else
				{
					// The test id is parsed from its string form, since the column can be DBNull.
					FeedbackId = new Guid(row["test_id"].ToString());
				}
				Department = row["department"] is DBNull ? null : row["department"].ToString();

				// Builds the two-part Area string from two columns: the first part is the
				// curriculum column as formatted, the second is "1" or "0" from the catalog flag.
				Area = string.Format("{0};{1}", row["showInCurriculum"], ((bool)row["isAvailableForEduCatalog"]) ? "1" : "0");

				TypeId = !row.IsNull("trainingType_id")
					? (EventType?)(int)row["trainingType_id"]
					: null;

				MailAddresses = row["notificationMailAddresses"].ToString();
				CurrentWorkflow = (WorkflowType)row["workflow"];
				// A null archive column counts as not archived; any value above zero counts as
				// archived.
				IsArchived = !row.IsNull("isArchived") ? (int)row["isArchived"] > 0 : false;
				MaxEventDurationDays = row["maxEventDurationDays"] != DBNull.Value
					? (int?)row["maxEventDurationDays"]
					: null;
				// A null color is kept as Color.Empty, which SaveDataToDatabase turns back into a
				// null ARGB value.
				CalendarColor = row.IsNull("calendarColor") ? Color.Empty : Color.FromArgb((int)row["calendarColor"]);
				InvitationMailTemplateId = CommonHelper.GetGuid(row["invitationMailTemplate_id"]);
				ProtocolTypeId = CommonHelper.GetGuidNullable(row["protocolType_id"]);
				ProtocolTypeVersion = row.GetColumnValue("protocolType_version", (int?)null);
				OnlyQualifiedTrainersAllowed = CommonHelper.GetInt(row["onlyQualifiedTrainersAllowed"], 0) == 1;
				AllowReservation = CommonHelper.GetBool(row["allowReservation"], false);

				LoadAnnotations(currentUser);

				// Guid.Empty is passed as the mandator filter for this lookup.
				Guid mandator = Guid.Empty;
				DataTable mandators = BOTraining.SelectNeededSeats(mandator, Id.Value);
				if (mandators != null)
				{
					_assignedMandators.AddRange(mandators.AsEnumerable().Select(mandator => mandator.Field<Guid>("mandator_id")));
				}

				DataTable mainFocuses = BOTraining.GetTrainingTitleMainFocuses(Id.Value);
				if (mainFocuses != null)
				{
					// Items are added to the existing list in place, and the snapshot receives a
					// copy of the same ids, so both start equal and HasChanged is false after
					// load.
					MainFocusIds.AddRange(mainFocuses.AsEnumerable().Select(mainFocus => mainFocus.Field<Guid>("id")));
					_originalMainFocusIds.AddRange(MainFocusIds);
				}

				// Written to the field directly, so loading the subjects does not call
				// ChangeDetected.
				_subjectIds = BOTraining.GetSubjectsByTrainingTitle(Id.Value, Version).Select(relation => relation.RelatedId).ToList();
			}
		}

		protected override void SaveDataToDatabase(AppUser currentUser)
		{
			// Only the copy passed to CreateTitle/ChangeTitle is cleaned; the MailAddresses
			// property keeps the value as entered.
			string cleanMailAdresses = MailAddresses;
			if (!string.IsNullOrEmpty(cleanMailAdresses))
			{
				// Avoid SMTP error on send an mail in IBookResponsesController.AddHistoryMessage
				// "System.FormatException: header values cannot contain newlines"
				cleanMailAdresses = cleanMailAdresses.Replace("\n", "");
				cleanMailAdresses = cleanMailAdresses.Replace("\r", "");
				cleanMailAdresses = cleanMailAdresses.Replace("\t", "");
			}

			var itemDtoResult = Veldabex.BizObjects.Mapper.DTO.ItemMapper.MapViewToDto(this, currentUser.MandantId);
			// A failed mapping stops the save before anything is written.
			if (itemDtoResult.Failure)
			{
				throw new Exception("Error mapping ItemModel to DTO in TrainingTitelModel");
			}
			var itemDto = itemDtoResult.Success ? itemDtoResult.Value : null;
			itemDto.ItemTypeId = 8;
			// The catalog flag sent to the database comes from AreaShowCatalog, so a Push title is
			// always saved as not in the catalog.
			itemDto.IsAvailableForEduCatalog = AreaShowCatalog;
			itemDto.RightGlobal = (int)Authorization.Global;
			itemDto.OwnerId = Authorization.NewOwnerId;

			// No Id means a new title: CreateTitle returns the id that all later steps rely on.
			if (Id == null)
			{
				Id = Veldabex.BizObjects.BOTraining.CreateTitle(
					currentUser.MandantId, CurrentWorkflow, itemDto, Contents, Target, Approach,
					Participants, ParticipantCount, Duration, Trainers, FeedbackId, Department, TypeId, CalendarColor.IsEmpty ? (int?)null : CalendarColor.ToArgb(),
					AreaShowCurriculum, IsArchived, currentUser.UserId, Objective, cleanMailAdresses,
					InvitationMailTemplateId, MaxEventDurationDays, ProtocolTypeId, ContactInformation, OnlyQualifiedTrainersAllowed, IsWaitingListAutomaticallyAdvanced, FeedbackId == null ? (int?)null : EndFeedbackReminderMonths, AllowReservation,
					EventFeedbackId, EventFeedbackStartWeeks, EventFeedbackRepeatWeeks, EventFeedbackEndMonths,
					DurationMinutes);

				// With multi-mandator enabled, an empty mandator selection is replaced by every
				// active mandator before the assignment is written.
				if (currentUser.Mandator.TrainingsMultiMandator)
				{
					// Mandator added if no other mandators are selected
					if (AssignedMandators.Count == 0)
					{
						DataTable dtMandators = Veldabex.BizObjects.BOMandator.GetActiveMandators();
						foreach (DataRow row in dtMandators.Rows)
						{
							AssignedMandators.Add((Guid)row["id"]);
						}
					}
					// Mandator assignment added
					Veldabex.BizObjects.BOTraining.ApplyMandatorsToTrainingTitle(Id.Value, AssignedMandators);
				}
			}
			else
			{
				// If the title was loaded as a distributed item, its original global right is
				// written back, not the read right shown while editing.
				itemDto.RightGlobal = (int)(OriginalGlobalRight ?? Authorization.Global);
				itemDto.OwnerId = Authorization.NewOwnerId;

				// The end-reminder months are only sent when a feedback test is set. The event
				// feedback weeks and end months are only sent when an event feedback is set, so
				// stale values are saved as null.
				Veldabex.BizObjects.BOTraining.ChangeTitle(
					itemDto, Contents, Target, Approach, Participants, ParticipantCount,
					Duration, Trainers, FeedbackId, Department, TypeId, (bool?)null,
					CalendarColor.IsEmpty ? (int?)null : CalendarColor.ToArgb(), AreaShowCurriculum, IsArchived,
					currentUser, MainVersion, InvitationMailTemplateId, MaxEventDurationDays, ProtocolTypeId,
					Objective, cleanMailAdresses,
					null, OnlyQualifiedTrainersAllowed, IsWaitingListAutomaticallyAdvanced, FeedbackId == null ? (int?)null : EndFeedbackReminderMonths, AllowReservation,
					EventFeedbackId, EventFeedbackId == null ? (int?)null : EventFeedbackStartWeeks, EventFeedbackId == null ? (int?)null : EventFeedbackRepeatWeeks, EventFeedbackId == null ? (int?)null : EventFeedbackEndMonths,
					DurationMinutes);
			}

			// The following steps all need Id.Value, which is set by now on both paths.
			SaveAnnotations(currentUser);

			SaveExcludedRatingCategories();

			// Runs on both create and update, with whatever AssignedMandators holds at this point.
			Veldabex.BizObjects.BOTraining.ApplyMandatorsToTrainingTitle(Id.Value, AssignedMandators);
			SaveContactInfo(MandatorId);

			// save main foci
			{
				// The combined main-focus update runs only if at least one focus was removed or
				// added.
				bool changesMade = false;

				// Remove main foci from training title
				List<Guid> mainFocusToRemove = _originalMainFocusIds.Except(MainFocusIds).ToList();
				if (mainFocusToRemove.Count > 0)
				{
					Veldabex.BizObjects.BOTraining.RemoveMainFocusesFromTrainingTitle(Id.Value, mainFocusToRemove);
					changesMade = true;
				}

				// Add main foci to training title
				List<Guid> mainFocusToAdd = MainFocusIds.Except(_originalMainFocusIds).ToList();
				if (mainFocusToAdd.Count > 0)
				{
					Veldabex.BizObjects.BOTraining.ApplyMainFocusesToTrainingTitle(Id.Value, mainFocusToAdd);
					changesMade = true;
				}

				if (changesMade)
				{
					BOTraining.UpdateTrainingTitleMainFocuses(Id.Value);
				}
			}

			// The subject update can produce a new version, and its number replaces Version so the
			// model points at that version.
			Veldabex.BizObjects.BOTraining.UpdateTrainingTitleSubjects(Id.Value, SubjectIds, out var newVersion);
			// if a new versioned element has been created the mainversion it is saved to reference the newly created version
			if (newVersion.HasValue)
				Version = newVersion;

			SaveAssignments(currentUser);

			// Remove possibly deleted target group exclusions
			List<int> excludedTargetGroupsToRemove = new();
			// Without an original model, no previously saved exclusions are known, so none are
			// removed here.
			if (_originalModel != null)
			{
				excludedTargetGroupsToRemove = ((ItemModel)_originalModel).RecertificationExcludedTargetGroups.Except(RecertificationExcludedTargetGroups).ToList();
			}

			if (excludedTargetGroupsToRemove.Count > 0)
			{
				Veldabex.BizObjects.BOItems.RemoveRecertificationExcludedTargetGroups(Id.Value, excludedTargetGroupsToRemove);
			}

			// Exclusions do not apply when no certification type is set, or when a fixed interval
			// has no override span (null or 0).
			bool recertificationExclusionsNotApplicable =
				CertificationType == default(CertificationType) || (CertificationType == CertificationType.FixInterval && (StatusOverrideSpanMonths == null || StatusOverrideSpanMonths == 0));

			// Save target group exclusions
			if (recertificationExclusionsNotApplicable && RecertificationExcludedTargetGroups.Count > 0)
			{
				// In that case, every exclusion still on the model is removed rather than saved.
				Veldabex.BizObjects.BOItems.RemoveRecertificationExcludedTargetGroups(Id.Value, RecertificationExcludedTargetGroups);
			}
			else if ((_originalModel != null && !((ItemModel)_originalModel).RecertificationExcludedTargetGroups.AreListsEqual(RecertificationExcludedTargetGroups, false)) ||
				RecertificationExcludedTargetGroups.Count > 0)
			{
				// Otherwise the current list is written if it differs from the original, compared
				// by AreaListsEqual with false as its second argument, or if it is non-empty.
				Veldabex.BizObjects.BOItems.ApplyRecertificationExcludedTargetGroups(Id.Value, RecertificationExcludedTargetGroups);
			}

			// save updated OU permissions
			if (!ValueEquality.AreDictionariesEqual(Authorization.OrganisationUnitsPermissions, ((ItemModel)_originalModel)?.Authorization.OrganisationUnitsPermissions))
			{
				Veldabex.BizObjects.BOItems.SaveItemOUPermissions(Id.Value, Authorization.OrganisationUnitsPermissions, currentUser.MandantId);

				// update Events OU permissions with the new inherited OUs
				if (_originalModel != null)
				{
					// Deferred LINQ query, so it is enumerated again for each Any and Contains
					// call below. For example, title OUs {X, Y} becoming {X} gives {Y}.
					IEnumerable<Guid> removedTitleOUPermisions = ((ItemModel)_originalModel).Authorization.OrganisationUnitsPermissions.Keys.Except(Authorization.OrganisationUnitsPermissions.Keys);
					if (removedTitleOUPermisions.Any())
					{
						// Selects this title's events from now on, in the current workflow, with
						// other filters left open; OU permissions that the title dropped are then
						// stripped from each event.
						DataTable trainingEvents = BOTraining.SelectEventsSimple(
							mandator_id: currentUser.MandantId,
							multiMandator: currentUser.Mandator.TrainingsMultiMandator,
							current_user_id: currentUser.UserId,
							workflow: CurrentWorkflow,
							year: null,
							trainingType_id: null,
							trainingTitle_id: Id,
							trainer_id: null,
							orgUnitIds: new List<Guid>(),
							includeOnlyOULeafManagers: false,
							targetGroupIds: new List<int>(),
							isAuthorizedForAllTgsContent: currentUser.HasFunction(Function.FcnIsAuthorizedForAllContentRegardlessOfTG),
							onlyWithUserFeedback: false,
							onlyWithParticipatedUsers: false,
							onlyWithTest: false,
							onlyPublished: null,
							onlyArchived: null,
							onlyClosed: null,
							onlyMicroTrainings: null,
							fromDate: DateTime.Now,
							untilDate: null);

						if (trainingEvents.Rows.Count > 0)
						{
							foreach (DataRow item in trainingEvents.Rows)
							{
								Guid eventId = CommonHelper.GetGuid(item["id"]);
								Result<Dictionary<Guid, Right>> getEventOUPerimissions = BOItems.GetAssignedItemOrganisationUnitsPermissions(
									itemId: eventId,
									version: null,
									mandatorId: currentUser.MandantId);

								if (getEventOUPerimissions.Success)
								{
									// Only events that hold at least one removed OU are rewritten.
									// An event with {Y, Z} and removed {Y} is saved with {Z}.
									if (getEventOUPerimissions.Value.Keys.Any(k => removedTitleOUPermisions.Contains(k)))
									{
										// removing inherited permisions to this Event
										Dictionary<Guid, Right> updatedEventOUPerimissions = getEventOUPerimissions.Value
											.Where(entry => !removedTitleOUPermisions.Contains(entry.Key))
											.ToDictionary(entry => entry.Key, entry => entry.Value);


										BOItems.SaveItemOUPermissions(
											item_id: CommonHelper.GetGuid(item["id"]),
											permissions: updatedEventOUPerimissions,
											mandatorId: currentUser.MandantId);
									}
								}
								else
								{
									// A failed lookup is logged, and the loop continues with the
									// next event.
									log.Error($"Error trying to get training event '{CommonHelper.GetGuid(item["id"])}' OU permissions. {getEventOUPerimissions.Error}");
								}
							}
						}
					}
				}
			}
		}

		public override void Save(AppUser currentUser)
		{
			// Taken before base.Save, so the creation mail goes out only for titles that had no Id
			// when Save was called.
			bool isNew = Id == null;

			base.Save(currentUser);

			// Inform Administrators
			if (isNew)
			{
				var templateConstant = "AdminTool.Inhalt.Trainings.TrainingTitle.CREATE";
				var context = new Veldabex.BizObjects.Mail.TrainingTitleContext(currentUser.MandantId, Id.Value, Title, currentUser.LogonName, currentUser.UserId);
				// The recipient only carries the current user's language; the template name and
				// the context decide the rest of the mail.
				var recipient = new Veldabex.BizObjects.Mail.MailRecipient() { LanguageId = currentUser.LanguageId };
				var placeholderCombiner = new Veldabex.BizObjects.Mail.Placeholders.MessagePlaceholderCombiner<Veldabex.BizObjects.Mail.ITrainingTitleContext>(
					context, new Veldabex.BizObjects.Mail.TrainingTitleMailFactory(), new Veldabex.BizObjects.ItemBooking.ActionExecutingUser());
				var mailSender = new Veldabex.BizObjects.Mail.CoordinatedMailSender(templateConstant, context, placeholderCombiner);
				mailSender.SendEmail(recipient);
			}
		}
	}
}
