/*
 * Books a set of selected users onto a training on an administrator's behalf. DenyReason collects
 * every blocking condition as combined flags, CanExecute allows the action only when none apply,
 * and Execute checks CanExecute again before doing any work. For MS Teams or online hybrid
 * participation, Execute first adds all users to the online meeting. It then, per user, books the
 * virtual classroom when needed, registers the booking and sends mails inside one transaction.
 * Afterwards it removes Teams attendees whose booking did not succeed. The session-code dictionary
 * is shared across these steps within one instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using log4net;
using Microsoft.Graph;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.MsTeams;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.Core;
using Veldabex.Core.Enums;
using static Veldabex.BizObjects.BOTraining;
using static Veldabex.BizObjects.BOTrainingAction;
using static Veldabex.BizObjects.VirtualClassRoom.ViteroSessionInformation;

namespace Veldabex.BizObjects.TrainingActions.Actions
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TrainingActionAdminBooking : TrainingActionBase
	{
		#region Definitions

		/// <summary>
		/// One logger shared by all instances; Vitero messages carry a banner prefix from
		/// ViteroHelper.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionAdminBooking));

		/// <summary>
		/// Produces mail senders from resource keys together with the action context.
		/// </summary>
		readonly IMailSenderFactory<ITrainingActionContext> _trainingActionMailManager;
		/// <summary>
		/// Keyed by user id and passed to BookUserInVitero and the registrar; SendNotifications
		/// reads a recipient's code from it. It lives as long as the instance and is never cleared,
		/// so entries accumulate across Execute calls.
		/// </summary>
		Dictionary<int, string> _virtualClassroomSessionCodes;

		#endregion

		#region Constructors

		/// <summary>
		/// Builds its own executing user and mail factory; the other constructor lets callers
		/// supply these and the registrars.
		/// </summary>
		public TrainingActionAdminBooking(TrainingActionContext trainingActionContext) : base(trainingActionContext)
		{
			TrainingActionExecutingUser = new ActionExecutingUser();
			_trainingActionMailManager = new TrainingMailFactory();
			_virtualClassroomSessionCodes = new Dictionary<int, string>();
		}

		public TrainingActionAdminBooking(
			TrainingActionContext trainingActionContext, IActionExecutingUser trainingActionExecutingUser,
			ITrainingActionRegistrar trainingActionRegistrar, IItemBookingActionRegistrar bookingRegistrar,
			IMailSenderFactory<ITrainingActionContext> trainingActionMailManager) : base(trainingActionContext,
			trainingActionRegistrar, bookingRegistrar)
		{
			this.TrainingActionExecutingUser = trainingActionExecutingUser;
			this._trainingActionMailManager = trainingActionMailManager;
			this._virtualClassroomSessionCodes = new Dictionary<int, string>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Each check adds either its own flag or Unknown, so the result carries every failing
		/// reason at once. For example, a closed training run by a user without the function yields
		/// TrainingIsClosed combined with UserMissingFunction.
		/// </summary>
		public override TrainingActionDenyReason DenyReason
		{
			get
			{
				// Very initial state will be UNKNOWN
				var denyReason = TrainingActionDenyReason.Unknown;

				// Initial check that there is active training
				denyReason |= TrainingActionContext.TrainingData != null
					? TrainingActionDenyReason.Unknown
					: TrainingActionDenyReason.TrainingNotFound;
				// The null test keeps IsClosed and IsCancelled from being read when no training
				// was found.
				denyReason |=
					TrainingActionContext.TrainingData != null && TrainingActionContext.TrainingData.IsClosed
						? TrainingActionDenyReason.TrainingIsClosed
						: TrainingActionDenyReason.Unknown;
				denyReason |=
					TrainingActionContext.TrainingData != null && TrainingActionContext.TrainingData.IsCancelled
						? TrainingActionDenyReason.TrainingIsCancelled
						: TrainingActionDenyReason.Unknown;

				// Check for function
				denyReason |= !TrainingActionExecutingUser.UserHasFunction(TrainingActionContext.ExecutingUserLogon,
					Function.FcnTrainingChangeStatus)
					? TrainingActionDenyReason.UserMissingFunction
					: TrainingActionDenyReason.Unknown;

				// User checks run only when the selection table has rows; an empty selection adds
				// no user-related flags.
				if (TrainingActionContext.SelectedUsersTable != null &&
				    TrainingActionContext.SelectedUsersTable.Rows.Count > 0)
				{
					// The validation lookup must succeed and return a non-null
					// BookingOrganisationUnitId for as many users as are selected. With 3 selected
					// and only 2 having an organisation unit, the flag is set for the whole
					// action.
					var validBookingUsersResult = BOTraining.GetUsersForTrainingForValidation(
						TrainingActionContext.TrainingId.Value,
						TrainingActionContext.SelectedUsers.Select(u => u.UserId).ToList(),
						TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId).TrainingsMultiMandator);

					// Check if any of the selected users are missing an OrganisationUnitId
					denyReason |=
						!(validBookingUsersResult.Success && validBookingUsersResult.Value
							.Where(u => u.BookingOrganisationUnitId != null).Count() ==
						TrainingActionContext.SelectedUsers.Count)
							? TrainingActionDenyReason.UserMissingOrganisationalUnitId
							: TrainingActionDenyReason.Unknown;

					//Only valid statuses are Bookable, Waiting Expired and Waiting
					denyReason |=
						TrainingActionContext.SelectedUsers.Where(
							u =>
								u.BookingStatus == BookingStatus.S20_BOOKABLE ||
								u.BookingStatus == BookingStatus.S25_EXPIRED ||
								u.BookingStatus == BookingStatus.S27_IS_WAITING).Count() != TrainingActionContext.SelectedUsers.Count
							? TrainingActionDenyReason.UserBookingNotBookable
							: TrainingActionDenyReason.Unknown;
				}

				return denyReason;
			}
		}

		public override bool CanExecute
		{
			// DenyReason is recomputed on every read, including the database lookup for selected
			// users.
			get { return this.DenyReason == TrainingActionDenyReason.Unknown; }
		}

		public override ActionType ActionType
		{
			get { return ActionType.BOOK; }
		}

		#endregion

		#region Methods

		public override Result<ItemBookingActionResult> Execute()
		{
			if (!CanExecute)
			{
				return Result.Fail<ItemBookingActionResult>("Action is not available currently.");
			}

			// Bookings are registered against ItemId, so an empty id stops the action before any
			// meeting or mail work.
			if (TrainingActionContext.ItemId == Guid.Empty)
			{
				return Result.Fail<ItemBookingActionResult>("Training ID in context is empty.");
			}

			// These stay null when notifications are skipped; SendNotifications is then never
			// called, so they are not dereferenced.
			IMailSender adminConfirmationSender = null;
			IMailSender confirmationMailSender = null;
			IMailSender icsMailSender = null;

			// create object for mail settings for admin notification
			if (!TrainingActionContext.SkipNotification)
			{
				adminConfirmationSender =
					_trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.BOOK.Admin",
						TrainingActionContext);

				// create object for mail settings for customer
				confirmationMailSender =
					_trainingActionMailManager.GetMailSender("AdminTool.Inhalt.Trainings.UserList.BOOK",
						TrainingActionContext);

				// create object for mail settings for outlook calendar object in customer mail
				icsMailSender =
					_trainingActionMailManager.GetMailSender("Process.Inhalt.Trainings.UserList.BOOK.ICS.PUBLISH",
						TrainingActionContext);
			}

			// The mandator supplies the Teams settings, Vitero booking data, organizer defaults
			// for calendar items and the reminder hours.
			Mandator sendingMandator = TrainingActionExecutingUser.ActionMandator(TrainingActionContext.MandatorId);
			// Register meeting before registering training
			Dictionary<int, MeetingParticipantInfo> addedUsers = new Dictionary<int, MeetingParticipantInfo>();
			// Filled through the out parameter of TryAddingAttendees and used to confirm which
			// users really reached the meeting.
			List<MeetingParticipantInfo> updatedAttendees = new List<MeetingParticipantInfo>();
			HashSet<int> addedMsTeamsUsers = new HashSet<int>();
			// Add Ms Teams users
			if (TrainingActionContext.TrainingData.IsMsTeams ||
			    (TrainingActionContext.TrainingData.IsHybrid &&
			     TrainingActionContext.HybridParticipation == HybridParticipation.Online))
			{
				// Teams attendees are added before any booking. If that fails, nothing has been
				// registered yet, so the action can return without cleanup.
				MsTeamsTrainingValidator validator = new MsTeamsTrainingValidator();
				var result = validator.TryAddingAttendees(sendingMandator.VeldabexSettings.Features.MSTeams,
					TrainingActionContext.TrainingData.ExternalLink,
					TrainingActionContext.SelectedUsers.Select(u => u.UserId), out updatedAttendees);
				if (!result.Success)
				{
					return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult()
					{
						Description = ExecutingUserResourceLookup("AdminTool.Inhalt.Trainings.UserList.Message.MsTeamsUpdateError")
					});
				}

				// A null value is treated as no added users, so every Teams user is then skipped
				// in the loop.
				addedUsers = result.Value ?? new Dictionary<int, MeetingParticipantInfo>();

				// Keeps only user ids whose participant info also appears in updatedAttendees,
				// matched by UPN or Azure id. Only these users continue to registration.
				addedMsTeamsUsers = new HashSet<int>(addedUsers.Where(pair => updatedAttendees.Contains(pair.Value, OnlineMeetingComparer.ParticipantUpnAzureIdComparer)).Select(pair => pair.Key));
			}

			// Starts with every selected user; a user is removed only after a completed
			// transaction, so whatever remains is the set of failures.
			var skippedRecipients = new List<MailRecipient>(TrainingActionContext.SelectedUsers);
			// Collects Vitero error messages, each followed by a line break for display.
			string failedBookings = string.Empty;

			foreach (var recipient in TrainingActionContext.SelectedUsers)
			{
				if (TrainingActionContext.TrainingData.IsVirtual)
				{
					Result<ItemBookingActionResult> vitreoBookingResult = BookUserInVitero(recipient.UserId,
						sendingMandator, _virtualClassroomSessionCodes,
						TrainingActionContext.ExecutingUserId);

					if (vitreoBookingResult.Failure)
					{
						log.Error($"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.ERROR)}Error occurred while attempting to book user '{recipient.UserId}' to training '{TrainingActionContext.ItemId}': '{vitreoBookingResult.Error}'");
						// An error text already collected (by substring match) is not added again,
						// so 5 users failing with the same message produce one line.
						if (failedBookings.Contains(vitreoBookingResult.Error))
						{
							continue;

						}

						failedBookings += vitreoBookingResult.Error + "<br>";
						continue;
					}
				}

				// If user is registered on Ms Teams, ensure that the user ms teams addition did not fail. 
				if ((TrainingActionContext.TrainingData.IsMsTeams ||
				    (TrainingActionContext.TrainingData.IsHybrid &&
				    TrainingActionContext.HybridParticipation == HybridParticipation.Online)) && !addedMsTeamsUsers.Contains(recipient.UserId))
				{
					// A Teams user who was not confirmed in the meeting is not registered and
					// stays in skippedRecipients.
					continue;
				}

				// Update the skippedRecipients if there is a failure to register or if some exception occurs.
				try
				{
					// Registration and notification share one scope, so leaving it without
					// Complete, whether through continue or an exception from mailing, discards
					// the enlisted work for that user.
					using (TransactionScope scope = new TransactionScope())
					{
						if (Registrar.RegisterAction(recipient.UserId,
							TrainingActionContext.ExecutingUserId, ActionType.BOOK, TrainingActionContext.ItemId,
							false, TrainingActionContext.Reason, TrainingActionContext.Expectations,
							_virtualClassroomSessionCodes, recipient.BookingOrganisationUnit_id,
							TrainingActionContext.HybridParticipation) == Guid.Empty)
						{
							// An empty Guid from the registrar means the booking was not
							// registered; the user stays skipped.
							continue;
						}

						if (!TrainingActionContext.SkipNotification)
						{
							SendNotifications(adminConfirmationSender, confirmationMailSender, icsMailSender,
								sendingMandator, recipient,
								TrainingActionContext.ExecutingUserId);
						}

						scope.Complete();
						skippedRecipients.Remove(recipient);
					}
				}
				catch (Exception e)
				{
					// The error is logged and the loop moves on to the next user, who stays in
					// skippedRecipients.
					log.Error("Unhandled registrar exception occurred when admin attempted training booking", e);
				}
			}

			// There was a Vitreo booking failure.
			if (!string.IsNullOrEmpty(failedBookings))
			{
				// Any Vitero failure fails the whole result, even if other users were booked, and
				// returns before the Teams cleanup below.
				return Result.Fail<ItemBookingActionResult>(new ItemBookingActionResult()
				{
					Title = ExecutingUserResourceLookup("AdminPage.WarningBoxCaption"),
					Description = failedBookings
				});
			}

			// Cancel Ms Teams registration if failed to book
			if (skippedRecipients.Any())
			{
				if (TrainingActionContext.TrainingData.IsMsTeams ||
				    (TrainingActionContext.TrainingData.IsHybrid &&
				     TrainingActionContext.HybridParticipation == HybridParticipation.Online))
				{
					try
					{
						// The query is lazy and is evaluated when the background task enumerates
						// it. It selects only users added to the meeting whose booking then
						// failed.
						var unregisteredUsers = addedUsers.Where(pair =>
								addedMsTeamsUsers.Contains(pair.Key) &&
								skippedRecipients.Exists(r => r.UserId == pair.Key))
							.Select(pair => pair.Value);

						// Running in a multithreaded environment. Removing in a fire and forget.
						// Even if removal of a user fails, just log the error at the front.
						_ = Task.Run(async () =>
							await OnlineMeetingManager.RemoveMeetingParticipants(
								sendingMandator.VeldabexSettings.Features.MSTeams,
								TrainingActionContext.TrainingData.ExternalLink, unregisteredUsers));
					}
					catch (Exception e)
					{
						log.Error("MS Teams meeting update failed while trying to cancel user(s) whose registration failed.", e);
					}
				}

				// Full names of all skipped users are joined with commas for the message.
				string failedUserNames = string.Join(",",
					skippedRecipients.Select((MailRecipient r) => r.GetFullName()));
				var bookingResult = new ItemBookingActionResult()
				{
					Description = ExecutingUserFormattedResourceLookup(
						"AdminTool.Inhalt.Trainings.UserList.Message.ErrorBookingParticipants", new object[] { failedUserNames })
				};
				// All users skipped is a failure; a partial success is Ok but carries the message.
				// For example, 3 selected with 1 skipped returns Ok.
				return skippedRecipients.Count == TrainingActionContext.SelectedUsers.Count
					? Result.Fail<ItemBookingActionResult>(bookingResult)
					: Result.Ok<ItemBookingActionResult>(bookingResult,
						"The following participants were skipped while booking: " + failedUserNames);
			}

			// Reached only when every selected user was booked.
			return Result.Ok(new ItemBookingActionResult());
		}

		/// <summary>
		/// Sends the admin mail, then the user confirmation, then a calendar item, in that order;
		/// the calendar item is sent only when the training has a start date.
		/// </summary>
		private void SendNotifications(IMailSender adminConfirmationSender, IMailSender confirmationMailSender,
			IMailSender icsMailSender, Mandator sendingMandator,
			MailRecipient recipient, int executingUserId)
		{
			// Send the mail to admin    
			adminConfirmationSender.SendEmail(recipient, null, recipient.UserId);

			string virtualClassroomCode = string.Empty;
			if (TrainingActionContext.TrainingData.IsVirtual)
			{
				// Missing codes are logged with placeholder text rather than failing the mail.
				virtualClassroomCode = _virtualClassroomSessionCodes.Keys.Any(k => k == recipient.UserId)
					? _virtualClassroomSessionCodes[recipient.UserId]
					: $"{"No session code!!!"}";
				log.Info(
					$"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}Sending confirmation e-mail for user '{recipient.UserId}' booked in training '{TrainingActionContext.ItemId}' with session code '{virtualClassroomCode}'");
			}


			// Send the notification mail to user
			confirmationMailSender.SendEmail(recipient, null, recipient.UserId);

			// Send AppointmentMail to user     
			if (!TrainingActionContext.TrainingData.StartDate.HasValue)
			{
				// Without a start date no calendar entry can be built, so only the two plain mails
				// go out.
				return;
			}
			// Only virtual trainings get a personal session link; for others the value passed to
			// the ICS builder is null.
			var virtualTrainingLink = TrainingActionContext.TrainingData.IsVirtual
				? ViteroHelper.GetVirtualSessionLink(sendingMandator, AppUser.Get(executingUserId),
					recipient.UserId,
					TrainingActionContext.ItemId)
				: null;
			// The organizer address comes from the training's organisation unit, with the
			// mandator's ICS organizer address and friendly name passed as defaults. Both Teams
			// and hybrid trainings pass true for the online-meeting flag.
			var appointmentText = AppointmentMailsICS.BuildICSItemFromTraining(
				TrainingActionContext.ItemId, TrainingActionContext.TrainingData.StartDate.Value,
				TrainingActionContext.TrainingData.EndDate, TrainingActionContext.TrainingData.Title,
				TrainingActionContext.TrainingData.TitleForLearners,
				TrainingActionContext.TrainingData.Location, TrainingActionContext.TrainingData.Description,
				TrainingActionContext.TrainingData.ExternalLink,
				TrainingActionContext.TrainingData.IsMsTeams || TrainingActionContext.TrainingData.IsHybrid,
				AppointmentMailsICS.Method.PUBLISH,
				recipient.Email,
				BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(sendingMandator.Id,
					TrainingActionContext.TrainingData.OrganizerId,
					sendingMandator.MailDefaultOrganizerAddressICS, sendingMandator.MailDefaultOrganizerICSFriendlyName, null)
				.OUMailAddress.Address,
				virtualTrainingLink, sendingMandator.TrainingNotificationsEmailICSReminderHoursBeforeStart, false);

			if (TrainingActionContext.TrainingData.IsVirtual)
			{
				log.Info(
					$"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}VirtualTrainingLink: '{virtualTrainingLink}' for Veldabex user ID '{recipient.UserId}' for ICS message generated");
				log.Info(
					$"{ViteroHelper.GetViteroBanner(ViteroHelper.BannerType.INFO)}ICS message for Veldabex user ID '{recipient.UserId}' is: '{appointmentText}'");
			}

			// The content type names the same PUBLISH method used to build the item, so the mail
			// is sent as a calendar item.
			icsMailSender.SendEmail(recipient, null, recipient.UserId,
				$"text/calendar; method={AppointmentMailsICS.Method.PUBLISH}",
				appointmentText);
		}
		#endregion
	}
}
