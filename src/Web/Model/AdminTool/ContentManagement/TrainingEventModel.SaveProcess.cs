/*
 * Sends the notification mails that follow saving a training event: room, media and date-change
 * mails to the booking side, update mails to participants and waiting-list users, and link and
 * calendar mails to newly added trainers. Start is the entry point. It stores the saving user and
 * the training in the static fields _user and _currentTraining, which every other method here
 * reads, and then decides from the change flags and lists which mails to send. Each mail is built
 * the same way: fill a context object, wrap it in a MessagePlaceholderCombiner with a matching
 * factory, and hand both to a CoordinatedMailSender under a template code key.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Veldabex.Core.DTO;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.PlaceholderFormatters;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.BizObjects.WaitingListAdvancement;
using Veldabex.Web.UI;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    public partial class TrainingEventModel : ItemModel, ICloneable, Veldabex.BizObjects.Authorization.IRelatedAuthorization, Veldabex.BizObjects.Authorization.IAuthorized
    {
        public partial class SaveProcess
        {
            #region "mails"

            private static void SendMailRoomDateChanged()
            {    
                try
                {
                    string codekey = "Training.ChangedRooms";

                    // Builds a comma-separated list of room names, preferring each room's learner
                    // title over its internal title. For example, rooms titled "A" and "B" (no
                    // learner titles) give "A, B".
                    string roomsNames = "";
                    foreach (Guid roomId in _currentTraining.Rooms)
                    {
                        DataRow row = BOTrainingLocations.GetTrainingLocationRoom(roomId);
                        // Rooms whose lookup row has an empty id are skipped, so they add neither
                        // a name nor a separator.
                        if (!string.IsNullOrEmpty(row["id"].ToString()))
                        {
                            // The separator is added only before the second and later names, which
                            // is why the list has no leading comma.
                            if (roomsNames.Length > 0)
                            {
                                roomsNames += ", ";
                            }
                            roomsNames += (row.IsNull("titleForLearners") || string.IsNullOrEmpty(row["titleForLearners"].ToString())) ? row["title"].ToString() : row["titleForLearners"].ToString();
                        }
                    }

                    DataRow loc = BOTrainingLocations.GetTrainingLocation((Guid)_currentTraining.TrainingLocationID!);
                    // The location name uses the same learner-title-first rule as the rooms.
                    var locationName = (string.IsNullOrEmpty(loc["titleForLearners"].ToString())) ? loc["title"].ToString() : loc["titleForLearners"].ToString();

                    TrainingActionContextData trainingAction = new()
                    {
                        Title = string.IsNullOrEmpty(_currentTraining.TitleForLearners) ? _currentTraining.Title : _currentTraining.TitleForLearners,
                        StartDate = _currentTraining.StartDate,
                        EndDate = _currentTraining.EndDate,
                        BufferBefore = _currentTraining.BufferBefore,
                        BufferAfter = _currentTraining.BufferAfter,
                        Location = locationName,
                        ExternalLink = _currentTraining.ExternalLink,
                        ExternalLinkLabel = _currentTraining.ExternalLinkLabel,
                        IsWaitingListAutomaticallyAdvanced = _currentTraining.IsWaitingListAutomaticallyAdvanced
                    };

                    // Parking...
                    var hotelParkinglocations = BOTrainingAction.GetHotelParkingLocations(_currentTraining.Id, _user.Mandator, _currentTraining.Hotels);
                    // The location row's parkingAddress_id is turned into a Guid before the
                    // parking lookup.
                    var trainingParkinglocations = BOTrainingAction.GetTrainingParkingLocations(WELRODOR.Utils.CommonHelper.GetGuid(loc["parkingAddress_id"]));

                    var rooms = roomsNames;

                    // The empty strings and null fill the media, overnight-stay and one further
                    // slot of the booking context. A room-change mail carries no media list,
                    // unlike SendMailMediaRequest.
                    TrainingBookingContext trainingBookingContext = new(
                        trainingAction,
                        rooms,
                        hotelParkinglocations,
                        trainingParkinglocations,
                        (Guid)_currentTraining.TrainingLocationID,
                        _user.Mandator.Id,
                        _user.UserId,
                        "",
                        "",
                        null,
                        _currentTraining.Id,
                        _currentTraining.OrganizerId);

                    
                    MessagePlaceholderCombiner<ITrainingBookingContext> combiner = new(trainingBookingContext, new TrainingBookingMailFactory(), new ActionExecutingUser());

                    string? alternateViewMIME = null;
                    string? alternateViewContents = null;

                    // The calendar part is built with the PUBLISH method for the training's
                    // location and attached to the mail as an alternate view.
                    ICSNotification icsNotification = BOTrainingLocations.CreateICSNotificationStrings(_user, AppointmentMailsICS.Method.PUBLISH, (Guid)_currentTraining.TrainingLocationID!, trainingBookingContext);
                    alternateViewMIME = icsNotification.AlternateViewMIME;
                    alternateViewContents = icsNotification.AlternateViewContents;

                    CoordinatedMailSender mailSender = new(codekey, trainingBookingContext, combiner);
                    // The recipient carries only the saving user's language. Who actually receives
                    // the mail is left to the sender for this code key and context.
                    MailRecipient recipientData = new() { LanguageId = _user.LanguageId };
                    mailSender.SendEmail(recipientData, null, null, alternateViewMIME, alternateViewContents);
                }
                catch (Exception oException)
                {
                    log.Error(oException);
                }
            }

            /// <summary>
            /// Sends one training-change notification under codekey. When recipient is null, the
            /// recipient data is looked up for userId, or for the saving user if userId is null.
            /// When ics is true, a PUBLISH calendar item addressed to the affected user is
            /// attached. Unlike the booking mails, exceptions outside the inner try propagate to
            /// the caller. That includes a null StartDate or EndDate in the casts below.
            /// </summary>
            private static void SendChangeMail(int? userId, string codekey, MailRecipient? recipient = null, bool ics = false)
            {
                string title = string.IsNullOrEmpty(_currentTraining.TitleForLearners) ? _currentTraining.Title : _currentTraining.TitleForLearners;
                DateTime startDateTime = (DateTime)_currentTraining.StartDate!;
                DateTime endDateTime = (DateTime)_currentTraining.EndDate!;

                if (recipient == null)
                {
                    // userId selects whose recipient data is loaded. The trainer mail in
                    // SendMailDateChanged passes null and so falls back to _user.UserId.
                    recipient = BOTraining.GetTrainingMailRecipientData(_user.Mandator, ((Guid)_currentTraining.Id!), userId.HasValue ? userId.Value : _user.UserId).Value;
                }

                Localization localization = new(recipient.LanguageId, _user.Mandator.ResourceString);
                // dateRange holds only the formatted start and dateRangeAlt only the formatted
                // end, each in the recipient's short date-time format. Neither is a true range.
                string dateRange = DateRangeFormatter.FormatDateRange(startDateTime, null, localization.ShortDateTimeFormat);
                string dateRangeAlt = DateRangeFormatter.FormatDateRange(endDateTime, null, localization.ShortDateTimeFormat);

                string dateOnly = string.Empty;
                string endDateOnly = string.Empty;
                string dateTimeFormatterOnly = string.Empty;
                string dateRangeFormatted = string.Empty;
                // These extra placeholder values are best effort. If formatting fails, the failure
                // is only logged as a warning, the affected strings stay empty, and the mail is
                // still sent.
                try
                {
                    dateOnly = DateRangeFormatter.FormatDateRange(startDateTime, null, localization.ShortDateOnlyFormat);
                    endDateOnly = DateRangeFormatter.FormatDateRange(endDateTime, null, localization.ShortDateOnlyFormat);
                    dateTimeFormatterOnly = PlaceholderFormatterFactory.GetPlaceholderFormatter(MailPlaceholderFormatterTypes.DateRangePlaceholderFormatter, new ResourceStringFormat(_user.Mandator.ResourceStringFormat)).FormatPlaceholderValue(recipient.LanguageId, startDateTime, endDateTime);
                    dateRangeFormatted = DateRangeFormatter.FormatDateRange(startDateTime, endDateTime, new Localization(recipient.LanguageId, _user.Mandator.ResourceString).ShortDateTimeFormat);
                }
                catch (Exception ex)
                {
                    log.Warn("Caught exception when trying to set place holder {startDateOnly}, {endDateOnly} or {dateRangeFormatted}", ex);
                }

                // The training is loaded fresh from storage together with the current workflow, so
                // placeholders and the ICS organizer address come from stored data rather than
                // only from the in-memory model.
                var training = new BOTrainingAction.Training(BOTraining.Select(_user.Mandator.Id, (Guid)_currentTraining.Id!), _currentTraining.CurrentWorkflow);

                TrainingNotificationContext notificationContext = new(title, dateRange, dateRangeAlt, dateOnly, endDateOnly, dateTimeFormatterOnly, string.Empty, (Guid)_currentTraining.Id!, _user.MandantId, _user.Mandator.SystemUser.UserId, null, (Guid)_currentTraining.Id!, _currentTraining.OrganizerId, training, dateRangeFormatted);

                // Affected-user details are filled only for a specific user. Database nulls become
                // empty strings, a missing gender becomes 0, and a missing language falls back to
                // the saving user's language.
                if (userId.HasValue)
                {
                    var currentUserData = BOUser.SelectByID(userId.Value);
                    var languageId = WELRODOR.Utils.CommonHelper.GetInt(currentUserData["Language_ID"], _user.LanguageId);
                    notificationContext.AffectedUserDetails = new UserBasicDetails
                    {
                        BusinessEmail = currentUserData["email"] == DBNull.Value ? string.Empty : currentUserData["email"].ToString(),
                        UserId = userId,
                        LanguageId = languageId,
                        FirstName = currentUserData["firstname"] == DBNull.Value ? string.Empty : currentUserData["firstname"].ToString(),
                        LastName = currentUserData["lastname"] == DBNull.Value ? string.Empty : currentUserData["lastname"].ToString(),
                        Logon = currentUserData["descUserCn"] == DBNull.Value ? string.Empty : currentUserData["descUserCn"].ToString(),
                        Gender = (Veldabex.Core.Enums.Gender)(currentUserData["gender"] == DBNull.Value ? 0 : WELRODOR.Utils.CommonHelper.GetInt(currentUserData["gender"].ToString()))
                    };
                }

                MessagePlaceholderCombiner<ITrainingNotificationContext> combiner = new(notificationContext, new TrainingNotificationMailFactory(), new ActionExecutingUser());

                CoordinatedMailSender oMailSender = new(codekey, notificationContext, combiner);

                string? alternateViewMIME = null;
                string? alternateViewContents = null;
                // The only caller in this file that sets ics also passes a user id, so
                // AffectedUserDetails has been filled and its BusinessEmail can serve as the
                // calendar attendee.
                if (ics)
                {
                    AppointmentMailsICS.Method icsMethod = AppointmentMailsICS.Method.PUBLISH;
                    alternateViewMIME = $"text/calendar; method={icsMethod.ToString()}";
                    alternateViewContents = AppointmentMailsICS.BuildICSItemFromTraining((Guid)_currentTraining.Id!, (DateTime)_currentTraining.StartDate!, _currentTraining.EndDate, _currentTraining.Title, _currentTraining.TitleForLearners, _currentTraining.Location, _currentTraining.Description, _currentTraining.ExternalLink, _currentTraining.IsMsTeams, icsMethod, notificationContext.AffectedUserDetails.BusinessEmail, notificationContext.Training.GetICSOrganizerSenderMail(_user.Mandator).Address, notificationContext.Training.ExternalLink, _user.Mandator.TrainingNotificationsEmailICSReminderHoursBeforeStart, _currentTraining.IsHybrid);
                }

                oMailSender.SendEmail(recipient, null, userId, alternateViewMIME, alternateViewContents);
            }

            /// <summary>
            /// Notifies people of a training date change. Nothing is sent for an unpublished or
            /// closed training, or one not yet saved (null Id). Active subscribers not on the
            /// waiting list each get two mails: a plain update and an ICS update. Then one trainer
            /// mail is sent, and then a waiting-list mail goes to each waiting-list user.
            /// </summary>
            public static void SendMailDateChanged()
            {
                if (!_currentTraining.IsPublished || _currentTraining.IsClosed || _currentTraining.Id == null)
                {
                    return;
                }
                
                // When trainings span several mandators, null is passed as the mandant filter;
                // otherwise only subscribers of the saving user's mandant are read.
                DataTable subscribers = BOTraining.GetUsersForTrainingActive(_user.Mandator.TrainingsMultiMandator ? null : TrainingEventModel.SaveProcess._user.MandantId, (Guid)_currentTraining.Id);

                List<TrainingUsersOnWaitList> users = BOTraining.GetUsersOnWaitlist((Guid)_currentTraining.Id, null).Value;

                foreach (DataRow row in subscribers.Rows)
                {
                    int userId = (int)row["user_id"];

                    // A subscriber who also appears on the waiting list is skipped here and gets
                    // only the waiting-list mail further down, so nobody receives both kinds.
                    if (!users.Any(x => x.UserId == userId))
                    {
                        // The plain mail and the calendar mail go out as two separate sends, plain
                        // first.
                        SendChangeMail(userId, "AdminTool.Inhalt.Trainings.UserList.UPDATE");
                        SendChangeMail(userId, "AdminTool.Inhalt.Trainings.UserList.UPDATE.ICS", null, true);
                    }
                }

                // Send mail to trainer
                SendChangeMail(null, "AdminTool.Inhalt.Trainings.UserList.UPDATE.Trainer");

                // Waiting-list users get no calendar attachment.
                foreach (var user in users)
                {
                    SendChangeMail(user.UserId, "AdminTool.Inhalt.Trainings.UserList.UPDATE.Waitlist");
                }
            }

            /// <summary>
            /// Sends the "Training.MediaRequest" mail listing the training's requested media for
            /// the given location. With sendEmptyList set, the list stays as the bare "- " prefix;
            /// Start uses this for the previous location after a location change. It returns early
            /// only when both the training's location and locationId are null. All exceptions are
            /// logged and swallowed.
            /// </summary>
            private static void SendMailMediaRequest(Guid? locationId, bool sendEmptyList = false)
            {
                try
                {
                    if (_currentTraining.TrainingLocationID == null && locationId == null)
                    {
                        return;
                    }

                    string codekey = "Training.MediaRequest";

                    // The list starts with "- ", so a length above 2 means at least one item has
                    // been appended and a separator is needed. For example, media {projector: 2,
                    // flipchart: 1} gives "- 2x projector<br />- 1x flipchart".
                    string mediaNames = "- ";
                    if (!sendEmptyList)
                    {
                        foreach (KeyValuePair<Guid, int> mediaId in _currentTraining.Media)
                        {
                            // Media entries whose lookup row has an empty id are left out of the
                            // list.
                            DataRow row = BOTrainingLocations.GetTrainingLocationMedia(mediaId.Key);
                            if (!string.IsNullOrEmpty(row["id"].ToString()))
                            {
                                if (mediaNames.Length > 2)
                                {
                                    mediaNames += "<br />- ";
                                }
                                // Each entry is the requested count from the Media dictionary
                                // value followed by the media title.
                                mediaNames += mediaId.Value + "x " + row["title"];
                            }
                        }
                    }

                    // The location passed in, not the training's current one, supplies the parking
                    // address and the location name.
                    DataRow loc = BOTrainingLocations.GetTrainingLocation((Guid)locationId!);
                    
                    // Parking...
                    Guid parkingAddressGuid = WELRODOR.Utils.CommonHelper.GetGuid(loc["parkingAddress_id"]);
                    var parkingAddressId = new Guid?(parkingAddressGuid);

                    string trainingParkinglocations = BOTrainingAction.GetTrainingParkingLocations(parkingAddressId);

                    TrainingActionContextData trainingAction = new()
                    {
                        Title = string.IsNullOrEmpty(_currentTraining.TitleForLearners) ? _currentTraining.Title : _currentTraining.TitleForLearners,
                        StartDate = (DateTime)_currentTraining.StartDate!,
                        EndDate = (DateTime)_currentTraining.EndDate!,
                        BufferBefore = _currentTraining.BufferBefore,
                        BufferAfter = _currentTraining.BufferAfter,
                        Location = string.IsNullOrEmpty(loc["titleForLearners"].ToString()) ? loc["title"].ToString() : loc["titleForLearners"].ToString(),
                        ExternalLink = _currentTraining.ExternalLink,
                        ExternalLinkLabel = _currentTraining.ExternalLinkLabel,
                        IsWaitingListAutomaticallyAdvanced = _currentTraining.IsWaitingListAutomaticallyAdvanced
                    };

                    // Hotel Parking
                    var hotelParkinglocations = BOTrainingAction.GetHotelParkingLocations(_currentTraining.Id, TrainingEventModel.SaveProcess._user.Mandator, _currentTraining.Hotels);

                    // Overnight Stay                    
                    string? overnightStay = BOTrainingAction.GetOvernightStay((Guid)_currentTraining.Id!, _user);

                    // Unlike the room-change mail, this context carries the media list and the
                    // overnight-stay text, and its rooms argument is empty.
                    TrainingBookingContext trainingBookingContext = new(                       
                        trainingAction,
                        string.Empty,                         
                        hotelParkinglocations,
                        trainingParkinglocations,
                        (Guid)locationId!,
                        _user.Mandator.Id,
                        _user.UserId,
                        mediaNames,
                        overnightStay,
                        null,
                        _currentTraining.Id,
                        _currentTraining.OrganizerId);

                    // No ICS part is attached, so the media request is a plain mail.
                    MessagePlaceholderCombiner<ITrainingBookingContext> combiner = new(trainingBookingContext, new TrainingBookingMailFactory(), new ActionExecutingUser());

                    CoordinatedMailSender mailSender = new(codekey, trainingBookingContext, combiner);
                    MailRecipient recipientData = new() { LanguageId = _user.LanguageId };
                    mailSender.SendEmail(recipientData);
                }
                catch (Exception oException)
                {
                    log.Error(oException);
                }
            }

            /// <summary>
            /// Sends the trainer calendar invitation. The code key depends on whether the training
            /// is MS Teams or hybrid. The PUBLISH item names the trainer as attendee, takes the
            /// organizer address from the training model, and uses the context's virtual-session
            /// link together with the mandator's reminder hours.
            /// </summary>
            private static void SendICSMailToTrainer(int? internalTrainerId, TrainingModelContext trainingModelContext)
            {
                string codekey = _currentTraining.IsMsTeams || _currentTraining.IsHybrid ? "Process.Trainings.MsTeams.Main.Trainer.Command.ADD.ICS.PUBLISH" : "Process.Trainings.Main.Trainer.Command.ADD.ICS.PUBLISH";

                AppointmentMailsICS.Method icsMethod = AppointmentMailsICS.Method.PUBLISH;
                string icsAlternateViewMime = $"text/calendar; method={icsMethod.ToString()}";
                string icsAlternateViewContents = AppointmentMailsICS.BuildICSItemFromTraining((Guid)_currentTraining.Id!, (DateTime)_currentTraining.StartDate!, _currentTraining.EndDate, _currentTraining.Title, _currentTraining.TitleForLearners, _currentTraining.Location, _currentTraining.Description, _currentTraining.ExternalLink, _currentTraining.IsMsTeams, icsMethod, trainingModelContext.AffectedUserDetails.BusinessEmail, trainingModelContext.TrainingModel.GetICSOrganizerSenderMail(_user.Mandator).Address, trainingModelContext.VirtualSessionLink, _user.Mandator.TrainingNotificationsEmailICSReminderHoursBeforeStart, _currentTraining.IsHybrid);
                MessagePlaceholderCombiner<ITrainerNotificationContext> combiner = new(trainingModelContext, new TrainerNotificationPlaceholderInitialiser(), new ActionExecutingUser());
                CoordinatedMailSender mailSender = new(codekey, trainingModelContext, combiner, _currentTraining.Id);

                // The affected trainer's details are logged as JSON before sending.
                log.InfoFormat("About to send ICS training mail for affected user {0}", JsonConvert.SerializeObject(trainingModelContext.AffectedUserDetails));

                mailSender.SendEmail(new MailRecipient(trainingModelContext.AffectedUserDetails), null, internalTrainerId, icsAlternateViewMime, icsAlternateViewContents);
            }

            /// <summary>
            /// Sends the trainer's plain notification mail, with no calendar part. The code key
            /// again depends on MS Teams or hybrid, and the mail is tied to the context's training
            /// id.
            /// </summary>
            private static void SendLinkMailToTrainer(int? internalTrainerId, AppUser appUser, TrainingModelContext trainingModelContext)
            {
                string codekey = _currentTraining.IsMsTeams || _currentTraining.IsHybrid ? "AdminTool.Trainings.MsTeams.Main.Trainer.Command.ADD" : "AdminTool.Trainings.Main.Trainer.Command.ADD";

                MessagePlaceholderCombiner<ITrainerNotificationContext> combiner = new(trainingModelContext, new TrainerNotificationPlaceholderInitialiser(), new ActionExecutingUser());
                CoordinatedMailSender oMailSender = new(codekey, trainingModelContext, combiner, trainingModelContext.TrainingId);
                oMailSender.SendEmail(new MailRecipient(trainingModelContext.AffectedUserDetails), null, internalTrainerId);
            }

            /// <summary>
            /// Notifies one newly added trainer. It looks up the trainer or user row, builds the
            /// recipient details and a trainer context, and then sends the link mail followed by
            /// the calendar mail. If no row is found, it logs an error and sends nothing.
            /// </summary>
            private static void SendMailToVirtualOrMsTeamsTrainer(Guid trainer_id, AppUser appUser, string externalLink)
            {
                DataRow trainerDataRow = BOTrainers.GetTrainerOrUser(trainer_id);
                if (trainerDataRow == null)
                {
                    log.ErrorFormat($"Failed to find details for trainer {trainer_id}, not possible to send trainer mails.");
                    return;
                }

                // internalTrainerId is null for a trainer row without a user_id. It is passed both
                // as the context's user ids and as the mail's user id.
                int? internalTrainerId = trainerDataRow.IsNull("user_id") ? null : WELRODOR.Utils.CommonHelper.GetInt(trainerDataRow["user_id"]);
                string externalLinkForMail = string.Empty;
                string externalLinkReplacement = string.Empty;

                // A missing language falls back to the mandator's default language, and an
                // unparsable gender falls back to Gender.none.
                UserBasicDetails trainerData = new UserBasicDetails
                {
                    UserId = internalTrainerId,
                    FirstName = trainerDataRow["firstName"].ToString(),
                    LastName = trainerDataRow["lastName"].ToString(),
                    LanguageId = WELRODOR.Utils.CommonHelper.GetInt(trainerDataRow["language_id"], appUser.Mandator.DefaultLanguageId),
                    Gender = WELRODOR.Utils.CommonHelper.ParseEnum(trainerDataRow["gender"], Veldabex.Core.Enums.Gender.none),
                    BusinessEmail = trainerDataRow["email"].ToString()
                };


                // A join link is built only for a virtual training where this trainer has a
                // session code. It is wrapped in an anchor whose text is a localized label in the
                // trainer's language. Otherwise the replacement stays empty.
                if (_currentTraining.TrainersVirtualSessionCodes.ContainsKey(trainer_id) && _currentTraining.IsVirtual)
                {
                    externalLinkForMail = VirtualClassRoomAPIFactory.CreateAPI(appUser.Mandator, appUser).BuildJoinURL(_currentTraining.TrainersVirtualSessionCodes[trainer_id]);
                    externalLinkReplacement = $"<a href=\"{externalLinkForMail}\">{_user.Mandator.ResourceString(trainerData.LanguageId, "MailTemplate.AdminTool.Label.virtualSessionLink")}</a>";
                }

                var training = new BOTrainingAction.Training(BOTraining.Select(_user.Mandator.Id, _currentTraining.Id!.Value), _currentTraining.CurrentWorkflow);

                // The freshly loaded training's ExternalLink is overwritten with the link passed
                // in from Start before the context is built.
                training.ExternalLink = externalLink;
                TrainingModelContext currentTrainingModelContext = new(training, training.Id, _user.Mandator.Id, _user.UserId, BOTrainingAction.ActionType.ADD, internalTrainerId, null, string.Empty, string.Empty, internalTrainerId, preconditions: null, null, null, null, training.Id, training.OrganizerId, BOLinks.GetLinkBaseUrl(_user.Mandator), externalLinkReplacement)
                {
                    AffectedUserDetails = trainerData
                };

                // The link mail is sent before the calendar mail. Both share the same context and
                // trainer details.
                SendLinkMailToTrainer(internalTrainerId, appUser, currentTrainingModelContext);
                SendICSMailToTrainer(internalTrainerId, currentTrainingModelContext);

            }  

            #endregion

            /// <summary>
            /// Reports whether any media rows are stored for the current training's id. It returns
            /// false both for a null table and for an empty one.
            /// </summary>
            private static bool HasLocationMedia(Guid location_id)
            {
                DataTable media = BOTrainingLocations.GetMediaForItem((Guid)_currentTraining.Id!);

                if ((media != null) && (media.Rows.Count > 0))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Entry point after a save. It must run before any mail method here, because it
            /// assigns the static _user and _currentTraining they all read. When sendMails is
            /// false, it only stores these fields and sends nothing.
            /// </summary>
            public static void Start(
                TrainingEventModel training,
                AppUser user,
                bool sendMails,
                List<Guid> newRooms,
                List<Guid> canceledRooms,
                List<Guid> newTrainers,
                Guid? oldLocationId,
                bool hasDifferentMedia,
                bool hasChangedTrainingDate
            )
            {
                _user = user;
                _currentTraining = training;

                if (sendMails)
                {
                    if (newRooms.Count > 0)
                    {
                        // New room bookings and cancellations are handled before any date or media
                        // mail.
                        SendMailRoomBookings(newRooms);
                    }

                    if (canceledRooms.Count > 0)
                    {
                        // Cancellations go to the previous location when one is given, otherwise
                        // to the training's current location.
                        if (oldLocationId.HasValue)
                        {
                            SendMailRoomsCanceled(canceledRooms, oldLocationId);
                        }
                        else
                        {
                            SendMailRoomsCanceled(canceledRooms, _currentTraining.TrainingLocationID);
                        }
                    }

                    // After a date change, rooms get a changed-date mail, and the media request is
                    // resent to the current location if there is any media or the media set
                    // differs.
                    if (hasChangedTrainingDate)
                    {
                        if (_currentTraining.Rooms.Count > 0)
                        {
                            SendMailRoomDateChanged();
                        }

                        if ((_currentTraining.Media.Count > 0)
                          | hasDifferentMedia)
                        {
                            SendMailMediaRequest(_currentTraining.TrainingLocationID);
                        }
                    }
                    else
                    {
                        // Without a date change, a location change is detected as follows: an old
                        // location was given and the current one is either missing or different.
                        bool otherLocation = false;
                        if (oldLocationId.HasValue)
                        {
                            if (!(_currentTraining.TrainingLocationID.HasValue && (oldLocationId.Value.CompareTo(_currentTraining.TrainingLocationID.Value) == 0)))
                            {
                                otherLocation = true;
                                // The old location receives an empty media list when media is
                                // found. The new location then receives the full list if the
                                // training has media.
                                if (HasLocationMedia(oldLocationId.Value))
                                {
                                    SendMailMediaRequest(oldLocationId.Value, true);
                                }
                                if (_currentTraining.Media.Count > 0)
                                {
                                    SendMailMediaRequest(_currentTraining.TrainingLocationID);
                                }
                            }
                        }

                        // A media change alone triggers a request only when the location did not
                        // change. This avoids sending a second request to the same location in the
                        // same save.
                        if (!otherLocation & hasDifferentMedia)
                        {
                            SendMailMediaRequest(_currentTraining.TrainingLocationID);
                        }
                    }

                    // Each newly added trainer gets their own link and calendar mails, in list
                    // order, with the training's external link.
                    if (newTrainers.Count > 0)
                    {
                        foreach (Guid trainer_id in newTrainers)
                        {
                            SendMailToVirtualOrMsTeamsTrainer(trainer_id, _user, _currentTraining.ExternalLink);
                        }
                    }
                }
            }
        }
    }

}
