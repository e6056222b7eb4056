/*
 * Books and updates the virtual-classroom session behind a training event, and models the event's
 * agenda days and agenda entries. SaveVirtualTrainingData creates or edits the remote activity
 * through the classroom API and fetches the session code. It then syncs registered trainers,
 * deletes remote files for removed attachments and uploads changed ones.
 * AddActivity2VirtualClassroom and GenerateBookingTitleWithPattern support it and write GroupId
 * and ActivityId back onto the model. TrainingEventAgendaDay loads its entries lazily, computes
 * their start times from the day's start time and durations, and saves them after itself.
 * TrainingEventAgendaEntry holds one entry keyed in memory by a per-instance grid identifier.
 */
namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    using Veldabex.BizObjects;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using WELRODOR.Utils;
    using System.ComponentModel.DataAnnotations;
    using log4net;
    using Veldabex.Core;
    using static Veldabex.BizObjects.BOAnnotations;
    using Veldabex.BizObjects.Model.AdminTool;
    using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
    using Veldabex.BizObjects.VirtualClassRoom;
    using static Veldabex.BizObjects.BOTrainingAgenda;

    public partial class TrainingEventModel
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingEventModel));

        /// <summary>
        /// Holds column-name constants for the hybrid and MS Teams flags.
        /// </summary>
        public class Columns
        {
            public static readonly string IsMsTeams = "isMsTeams";
            public static readonly string IsHybrid = "isHybrid";
        }

        /// <summary>
        /// Pushes the event to the virtual classroom. It returns Result.Ok with collected warnings
        /// when trainer registration or attachment handling only partly works, and Result.Fail when
        /// booking, session code or activity id cannot be obtained.
        /// </summary>
        public Result SaveVirtualTrainingData(AppUser user, bool forceNew = false)
        {
            // Nothing is sent for events that are not virtual, are closed, or are already saved
            // and have started; these cases count as success.
            if (!this.IsVirtual || IsClosed || (Id != null && StartDate.Value < DateTime.Now)) return Result.Ok();
            // An all-day event stored with equal start and end at midnight gets an end one day
            // later. For example, start and end both at 00:00 of one day become 00:00 to 00:00 of
            // the next day, so the remote booking has a real duration.
            if (StartDate.HasValue && EndDate.HasValue && StartDate.Equals(EndDate) && StartDate.Value.Hour == 0 && StartDate.Value.Minute == 0 && StartDate.Value.Second == 0)
            {
                EndDate = EndDate.Value.AddDays(1);
            }

            // The API comes from a factory per mandator and user. A null API means the mandator
            // has no usable classroom, which is reported as the generic error.
            IVirtualClassRoomAPI api = VirtualClassRoomAPIFactory.CreateAPI(user.Mandator, user);
            if (api == null) return Result.Fail(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.Error"));
            // Buffers and room size fall back to 0 through CommonHelper.GetInt when they cannot be
            // read as integers.
            IVirtualClassRoomActivity activity = new VirtualClassRoomActivity() 
            { 
                GroupID = GroupId, 
                Title = GenerateBookingTitleWithPattern(user.Mandator),
                Start = StartDate,
                End = EndDate,
                StartBuffer = CommonHelper.GetInt(BufferBefore, 0),
                EndBuffer = CommonHelper.GetInt(BufferAfter, 0),
                RoomSize = CommonHelper.GetInt(RoomSize, 0)
            };

            bool result = false;

            // A new booking is made for unsaved events, forced copies, or events that have never
            // received an activity id. Otherwise the existing activity is edited.
            if (Id == null || forceNew || ActivityId == null)
            {
                var addResult = AddActivity2VirtualClassroom(user.Mandator, activity, api);
                result = addResult.Success;
                if (!result)
                    return Result.Fail(addResult.Error);
            }
            else
            {
                activity.ActivityID = ActivityId.ToString();
                result = api.EditActivity(activity);

                // If editing fails with error code 506 and the start is still ahead, the old ids
                // are dropped and a fresh booking is made instead.
                if (!result && api.LastErrorCode == 506 && activity.Start > DateTime.Now)
                {
                    // The chained assignment clears GroupId and ActivityId on the model and the
                    // group on the activity. AddActivity2VirtualClassroom therefore sees a null
                    // GroupId and requests room sizes and a new group.
                    activity.GroupID = GroupId = ActivityId = null;
                    activity.ActivityID = null;

                    result = AddActivity2VirtualClassroom(user.Mandator, activity, api).Success;
                }
            }

            // A failed booking for an event whose end has already passed ends the method with
            // success, and no trainers or attachments are processed.
            if (!result && activity.End < DateTime.Now)
            {
                string.Format("{0}\n{1}",
                    api.LastErrorCode == 501 ? user.Mandator.ResourceString("AdminTool.VirtualClassroom.Error.NoRoomSizeAvailable") : user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.Error"),
                    api.LastErrorCode != 501 ? api.LastError : string.Empty);
                return Result.Ok();
            }

            // The session code is read once, after a successful booking, only while the model
            // still has none. An empty code from the schedule fails the save.
            if (result && string.IsNullOrEmpty(VirtualSessionCode))
            {
                VirtualClassRoomActivitySchedule schedule = api.GetActivitySchedule(ActivityId.ToString());
                if (!string.IsNullOrEmpty(schedule.SessionCode))
                {
                    VirtualSessionCode = schedule.SessionCode;
                }
                else
                {
                    return Result.Fail(string.Format("{0}\n{1}",
                        user.Mandator.ResourceString("AdminTool.VirtualClassroom.Error.NoSessionCodeCreated"),
                        api.LastErrorCode > 3 ? api.LastError : string.Empty));
                }
            }

            StringBuilder trainerMessages = new StringBuilder();

            // Entferne erstmal alle alten Trainer
            if (ActivityId != null)
            {
                // Trainer sync compares the remote instructors with the local trainers by the
                // local "vitero_id" column. A local trainer with no such id never matches, so that
                // trainer is always treated as new.
                var currentViteroTrainers = api.GetRegisteredUsers(ActivityId.ToString()).Where(t => t.UserRoleType == VirtualClassRoomUserRoleType.instructor);
                // Trainer ids whose user row cannot be found are dropped. The projection is
                // deferred, so the user lookup runs again each time this sequence is enumerated
                // below.
                var currentVeldabexTrainers = Trainers.Select(x => new { trainer_id = x, trainerUserRow = BOUser.SelectUser_FillTableCache(x) }).Where(x => x.trainerUserRow != null).Select(x => new { trainer_id = x.trainer_id, trainerUserRow = x.trainerUserRow });

                // Unregisters each remote instructor whose user id matches no local trainer's
                // vitero_id.
                foreach (string trainer_id in currentViteroTrainers.Where(t => !currentVeldabexTrainers.Any(x => string.Equals(t.UserID, x.trainerUserRow.IsNull("vitero_id") ? string.Empty : x.trainerUserRow["vitero_id"].ToString()))).Select(t => t.UserID))
                {

                    api.UnregisterUser(ActivityId.ToString(), trainer_id);
                }

                // Registers each local trainer not yet present as a remote instructor.
                foreach (var trainer in currentVeldabexTrainers.Where(x => !currentViteroTrainers.Any(t => string.Equals(t.UserID, x.trainerUserRow.IsNull("vitero_id") ? string.Empty : x.trainerUserRow["vitero_id"].ToString()))))
                {
                    string viteroId = trainer.trainerUserRow.IsNull("vitero_id") ? string.Empty : trainer.trainerUserRow["vitero_id"].ToString();
                    // Builds the user model from the trainer's row, turning null columns into
                    // empty strings.
                    var userModel = new Veldabex.BizObjects.Model.AdminTool.UserModel()
                    {
                        UserID = CommonHelper.GetInt(trainer.trainerUserRow["intUserCn"], 0),

                        Logon = trainer.trainerUserRow.IsNull("descUserCn") ? string.Empty : trainer.trainerUserRow["descUserCn"].ToString(),
                        FirstName = trainer.trainerUserRow.IsNull("Vorname") ? string.Empty : trainer.trainerUserRow["Vorname"].ToString(),
                        LastName = trainer.trainerUserRow.IsNull("Nachname") ? string.Empty : trainer.trainerUserRow["Nachname"].ToString(),
                        BusinessContact =
                        {
                            EMail = trainer.trainerUserRow.IsNull("email") ? string.Empty : trainer.trainerUserRow["email"].ToString(),
                            Street = trainer.trainerUserRow.IsNull("streetname") ? string.Empty : trainer.trainerUserRow["streetname"].ToString(),
                            Number = trainer.trainerUserRow.IsNull("streetnumber") ? string.Empty : trainer.trainerUserRow["streetnumber"].ToString(),
                            Town = trainer.trainerUserRow.IsNull("town") ? string.Empty : trainer.trainerUserRow["town"].ToString(),
                            ZipCode = trainer.trainerUserRow.IsNull("zipcode") ? string.Empty : trainer.trainerUserRow["zipcode"].ToString(),
                            CountryValue = trainer.trainerUserRow.IsNull("country") ? (Veldabex.Core.Enums.Country?)null : (!string.IsNullOrWhiteSpace(trainer.trainerUserRow["country"].ToString()) ? (Veldabex.Core.Enums.Country)Enum.Parse(typeof(Veldabex.Core.Enums.Country), trainer.trainerUserRow["country"].ToString()) : (Veldabex.Core.Enums.Country?)(null)),
                            Phone = trainer.trainerUserRow.IsNull("phone") ? string.Empty : trainer.trainerUserRow["phone"].ToString(),
                            Mobile = trainer.trainerUserRow.IsNull("mobile") ? string.Empty : trainer.trainerUserRow["mobile"].ToString()

                        },

                        Company = trainer.trainerUserRow.IsNull("companyAD") ? string.Empty : trainer.trainerUserRow["companyAD"].ToString(),
                        Title = trainer.trainerUserRow.IsNull("title") ? string.Empty : trainer.trainerUserRow["title"].ToString(),
                        Language_Id = CommonHelper.GetInt(trainer.trainerUserRow["Language_ID"])
                    };

                    // A trainer without a remote user id is first created in the classroom. On
                    // failure two messages are collected and viteroId stays empty, so registration
                    // below is skipped.
                    if (string.IsNullOrEmpty(viteroId))
                    {
                        Result<string> addResult = ViteroHelper.AddUserToVirtualClassRoom(api, userModel);
                        if (addResult.Failure)
                        {

                            trainerMessages.Append(string.Format(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.ErrorCannotRegisterTrainer"), string.Format("{0}, {1} ({2})", trainer.trainerUserRow["Nachname"].ToString(), trainer.trainerUserRow["Vorname"].ToString(), trainer.trainerUserRow["descUserCn"].ToString())) + "<br/>");
                            trainerMessages.Append(user.Mandator.ResourceString("AdminTool.Inhalt.Trainings.UserList.Message.NoVirtualClassroomUser") + "<br/>");
                        }
                        else
                        {
                            viteroId = addResult.Value;
                        }
                    }

                    if (!string.IsNullOrEmpty(viteroId))
                    {
                        // Registers the trainer in the group and activity. The returned session id
                        // is stored per local trainer id in TrainersVirtualSessionCodes.
                        string sessionId = ViteroHelper.RegisterInVirtualClassRoom(userModel, api, viteroId, GroupId.ToString(), ActivityId.ToString(), true);
                        if (!string.IsNullOrEmpty(sessionId))
                        {
                            this.TrainersVirtualSessionCodes[trainer.trainer_id] = sessionId;
                        }
                        else
                        {
                            trainerMessages.Append(string.Format(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.ErrorCannotRegisterTrainer"), string.Format("{0}, {1} ({2})", trainer.trainerUserRow["Nachname"].ToString(), trainer.trainerUserRow["Vorname"].ToString(), trainer.trainerUserRow["descUserCn"].ToString())));
                        }
                    }
                }
            }
            else
            {
                // Reaching here without an activity id means no booking exists, so trainers cannot
                // be synced.
                return Result.Fail(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.ErrorNoBooking"));
            }

            // Attachments löschen
            if (Id.HasValue && !forceNew)
            {
                // For a saved event that is not a forced copy, each stored annotation whose id is
                // absent from the model's Annotations has its remote file deleted. The file name
                // is looked up only to label the error message.
                foreach (System.Data.DataRow annotationRow in BOAnnotations.GetAnnotations(user.Mandator, Id, null, null).AsEnumerable().Where(row => !this.Annotations.Select(a => a.Id).Contains((Guid)row["id"])))
                {
                    string fileName = null;
                    if (!annotationRow.IsNull("file_id"))
                    {
                        string contentType = null;
                        string fileData = null;
                        BOFiles.SelectFile((Guid)annotationRow["file_id"], out contentType, out fileName, out fileData);
                    }
                    if (!annotationRow.IsNull("node_id"))
                    {
                        if (!api.DeleteFile((int)annotationRow["node_id"]))
                            trainerMessages.Append(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.ErrorAttachmentDelete") + ": " + fileName + Environment.NewLine);
                    }
                }
            }

            // Attachments aktualisieren
            if (this.Annotations.Count > 0)
            {
                // Only Agenda, Presentation and Welcome attachments are uploaded to the classroom.
                // Other types are saved locally but never sent.
                List<AnnotationType> expectedAnnotationTypes = new List<AnnotationType>();
                expectedAnnotationTypes.Add(AnnotationType.Agenda);
                expectedAnnotationTypes.Add(AnnotationType.Presentation);
                expectedAnnotationTypes.Add(AnnotationType.Welcome);

                foreach (var annotationModel in this.Annotations)
                {
                    // A forced copy gives each annotation an id if it has none and saves it before
                    // upload, so SaveAnnotation below has an id to write to.
                    if (forceNew)
                    {
                        if (!annotationModel.Id.HasValue)
                            annotationModel.Id = Guid.NewGuid();

                        annotationModel.Save(user);
                    }

                    // Re-uploads when the event is new, the file changed or a copy is forced. The
                    // old remote node is deleted first, so a failed upload leaves the annotation
                    // with no remote file.
                    if (!Id.HasValue || annotationModel.FileHasChanged || forceNew)
                    {
                        // Compare attachment data
                        // Attachment wurde entfernt oder ersetzt
                        // a) Alten und nicht mehr referenzierten Attachment entfernen
                        if (annotationModel.NodeId.HasValue)
                        {
                            if (!api.DeleteFile(annotationModel.NodeId.Value))
                            {
                                trainerMessages.Append(user.Mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.ErrorAttachmentDelete") + ": " + annotationModel.FileName + Environment.NewLine);
                            }
                        }

                        // b) Neuen Attachment upload
                        if (expectedAnnotationTypes.Contains(annotationModel.AnnotationType))
                        {
                            if (annotationModel.FileId.HasValue)
                            {
                                string contentType = null;
                                string originalFileName = null;
                                byte[] fileData = null;
                                int fileSize = 0;
                                BOFiles.SelectFile(annotationModel.FileId.Value, out originalFileName, out contentType, out fileData, out fileSize);

                                // Files with size 0 are not uploaded.
                                if (fileSize > 0)
                                {
                                    // The stored file's original name replaces the annotation's
                                    // file name for new events, forced copies or when the names
                                    // differ. The upload then always uses the original name.
                                    if (!Id.HasValue || (annotationModel.FileName != originalFileName) || forceNew)
                                    {
                                        annotationModel.FileName = originalFileName;
                                    }

                                    // The file goes into the event's group, under the annotation
                                    // type's name. A positive node id counts as success and is
                                    // persisted with the annotation.
                                    int nodeId = api.UploadFile(annotationModel.FileName, fileData, GroupId.ToString(), annotationModel.AnnotationType.ToString());
                                    if (nodeId > 0)
                                    {
                                        annotationModel.NodeId = nodeId;
                                        BOAnnotations.SaveAnnotation(user.UserId, user.Mandator.Id, annotationModel.Id.Value, annotationModel.Title, annotationModel.Description, annotationModel.FileId, annotationModel.AnnotationType, annotationModel.NodeId);
                                    }
                                    else
                                    {
                                        trainerMessages.Append(string.Format(user.Mandator.ResourceString("AdminTool.VirtualClassroom.Error.UploadFile"), originalFileName, annotationModel.Title));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Collected trainer and attachment problems are returned through Result.Ok together
            // with the message text, not as a failure.
            if (trainerMessages.Length > 0)
                return Result.Ok(false, trainerMessages.ToString());

            return Result.Ok();
        }





        /// <summary>
        /// Books the activity, reserving a group first when the model has none. It writes GroupId
        /// and ActivityId back onto the model, and on failure it tries to remove the group again.
        /// </summary>
        private Result AddActivity2VirtualClassroom(Mandator mandator, IVirtualClassRoomActivity virtualClassRoomActivity, IVirtualClassRoomAPI virtualClassRoomAPI)
        {
            if (virtualClassRoomActivity == null) return Result.Fail(mandator.ResourceString("AdminTool.Kommunikation.AdminNetucate.Error"));

            // Only a new group needs room sizes. GetRoomSizes fills the group id into the activity
            // by ref, and it is stored on the model before the size check, so a group stays set
            // even when the size check fails.
            if (GroupId == null)
            {
                // The title is HTML-encoded only on this path, when a new group is created.
                virtualClassRoomActivity.Title = System.Web.HttpUtility.HtmlEncode(virtualClassRoomActivity.Title);
                List<int> roomsize = virtualClassRoomAPI.GetRoomSizes(ref virtualClassRoomActivity);
                GroupId = virtualClassRoomActivity.GroupID;
                // The configured RoomSize must be one of the sizes the API offers. For example,
                // offered sizes 10 and 25 with RoomSize 20 fail here.
                if (!roomsize.Contains(Convert.ToInt32(RoomSize)))
                {
                    return Result.Fail(mandator.ResourceString("AdminTool.VirtualClassroom.Error.NoRoomSizeAvailable"));
                }
            }

            // AddActivity returns the new activity id through the ref argument. It is converted to
            // int and kept as ActivityId.
            if (virtualClassRoomAPI.AddActivity(ref virtualClassRoomActivity))
            {
                ActivityId = Convert.ToInt32(virtualClassRoomActivity.ActivityID);
            }
            else
            {
                // The message adds API detail only for error codes above 3, with code 501 shown as
                // a booking collision.
                string resultMsg = string.Format("{0}. {1}",
                    mandator.ResourceString("AdminTool.VirtualClassroom.Error.BookingNoPossible"),
                    virtualClassRoomAPI.LastErrorCode > 3 ?
                        (
                        virtualClassRoomAPI.LastErrorCode == 501 ? mandator.ResourceString("AdminTool.VirtualClassroom.Error.BookingCollision") : virtualClassRoomAPI.LastError
                        )
                        : string.Empty);

                // A failed booking deletes whichever group GroupId holds, including one that
                // existed before this call. If deletion fails, the message is replaced, with code
                // 151 shown as a cannot-delete-group text.
                if (GroupId != null)
                {
                    if (virtualClassRoomAPI.DeleteGroup(GroupId.Value))
                        GroupId = null;
                    else
                        resultMsg = string.Format("{0}. {1}",
                            mandator.ResourceString("AdminTool.VirtualClassroom.Error.BookingNoPossible"),
                            virtualClassRoomAPI.LastErrorCode > 3 ?
                            (
                                virtualClassRoomAPI.LastErrorCode == 151 ? mandator.ResourceString("AdminTool.VirtualClassroom.Error.CannotDeleteVirtualGroup") : virtualClassRoomAPI.LastError
                            )
                            : string.Empty);
                }

                return Result.Fail(resultMsg);
            }
            return Result.Ok();
        }



        /// <summary>
        /// Fills the mandator's title pattern with the learner title, or the plain Title when that
        /// is empty, and with start and end date and time. For example, pattern "{title}
        /// {starttime}" with Title "Intro" yields "Intro" followed by the start's short time
        /// string. Both dates must be set. A missing or blank result falls back to the title alone.
        /// </summary>
        private string GenerateBookingTitleWithPattern(Mandator mandator)
        {
            string bookingTitle = string.Empty;
            if (!string.IsNullOrEmpty(mandator.AutoBookingTitlePattern))
            {
                bookingTitle = mandator.AutoBookingTitlePattern
                    .Replace("{title}", string.IsNullOrEmpty(this.TitleForLearners) ? this.Title : this.TitleForLearners)
                    .Replace("{startdate}", this.StartDate.Value.ToShortDateString())
                    .Replace("{starttime}", this.StartDate.Value.ToShortTimeString())
                    .Replace("{enddate}", this.EndDate.Value.ToShortDateString())
                    .Replace("{endtime}", this.EndDate.Value.ToShortTimeString());
            }

            if (string.IsNullOrWhiteSpace(bookingTitle))
                bookingTitle = string.IsNullOrEmpty(this.TitleForLearners) ? this.Title : this.TitleForLearners;

            return bookingTitle;
        }


        /// <summary>
        /// Represents one agenda day of a training. It keeps its entries in a private dictionary
        /// keyed by grid identifier, loaded from the database on first read, and saves them after
        /// itself.
        /// </summary>
        [Serializable]
        public class TrainingEventAgendaDay : AbstractModelBase<Guid>
        {
            private bool _active;
            private int _orderId;
            private TimeSpan? _startTime;
            private Dictionary<Guid, TrainingEventAgendaEntry> _agendaItems;
            private Guid _training_id;

            /// <summary>
            /// Marks that loading has been attempted, so a day without an Id is not reloaded on
            /// later reads.
            /// </summary>
            private bool _loaded;

            public TrainingEventAgendaDay(int orderId)
            {
                _orderId = orderId;
                _active = false;
            }

            /// <summary>
            /// Counts the day as changed if the base says so or it has no Id. Once entries are
            /// loaded, it also counts as changed when any entry is flagged Removed (the raw count
            /// then exceeds the filtered Agenda count), or when any entry changed or has no Id.
            /// </summary>
            public override bool HasChanged
            {
                get
                {
                    if (base.HasChanged || !this.Id.HasValue)
                        return true;

                    if (this._agendaItems != null)
                    {
                        if (this._agendaItems.Count != this.Agenda.Count)
                            return true;

                        foreach (TrainingEventAgendaEntry agendaEntry in this._agendaItems.Values)
                        {
                            if (!agendaEntry.HasChanged && agendaEntry.Id != null)
                                continue;

                            return true;
                        }
                    }

                    return false;
                }
            }


            /// <summary>
            /// ResetChanges clears the change flags raised by setting TrainingId, so a new day
            /// reports a change only through its missing Id.
            /// </summary>
            public TrainingEventAgendaDay(Guid training_id, int orderId)
                : this(orderId)
            {
                this.TrainingId = training_id;
                ResetChanges();
            }

            #region properties
            public int OrderId
            {
                get
                {
                    return _orderId;
                }
                set
                {
                    // ChangeDetected is raised only when the value really differs; the same
                    // pattern is used by the setters below.
                    if (_orderId != value)
                        ChangeDetected();
                    _orderId = value;
                }
            }

            public Guid TrainingId
            {
                get
                {
                    return _training_id;
                }
                set
                {
                    if (_training_id != value)
                        ChangeDetected();
                    _training_id = value;
                }
            }

            public bool IsActive
            {
                get
                {
                    return _active;
                }
                set
                {
                    if (_active != value)
                        ChangeDetected();
                    _active = value;
                }
            }

            /// <summary>
            /// Places the new entry after all current entries. Its start is the day's start plus
            /// the sum of their durations. For example, a 09:00 start with entries of 45 and 90
            /// minutes gives 11:15. Duration is then reset to the mandator default and OrderId to
            /// count plus one.
            /// </summary>
            public void AddEntry(TrainingEventAgendaEntry newEntry, Mandator mandator)
            {
                // A day with no start time takes the mandator default without raising a change.
                if (_startTime == null)
                {
                    _startTime = mandator.TrainingAgendaDayDefaultStartTime;
                }

                TimeSpan newEntryStartTime = _startTime.Value;
                foreach (var item in Agenda.Values)
                {
                    newEntryStartTime = newEntryStartTime.Add(TimeSpan.FromMinutes(item.Duration));
                }

                newEntry.StartTime = newEntryStartTime;
                newEntry.Duration = mandator.TrainingAgendaDefaultDuration;
                newEntry.OrderId = Agenda.Count + 1;
                // Reading Agenda in the loop above creates the dictionary first. Add throws if an
                // entry with the same grid identifier is already present, even a removed one.
                _agendaItems.Add(newEntry.GridIdentifier, newEntry);
            }


            /// <summary>
            /// Replaces the entry stored under its grid identifier and ignores null. The dictionary
            /// must already exist, which happens once Agenda has been read.
            /// </summary>
            public void UpdateEntry(TrainingEventAgendaEntry entry)
            {
                if (entry != null)
                {
                    _agendaItems[entry.GridIdentifier] = entry;
                }
            }

            public TimeSpan? StartTime
            {
                get
                {
                    return _startTime;
                }
                // A null value is ignored, so the start time cannot be cleared through this
                // setter.
                set
                {
                    if (value != null)
                    {
                        if (_startTime != value)
                            ChangeDetected();
                        _startTime = value;
                    }
                }
            }


            /// <summary>
            /// On first read of a saved day it loads the entries and gives each a start time,
            /// cumulative from the day's StartTime, which must be set. Each read builds a new
            /// dictionary of non-removed entries sorted by OrderId. Adding to or removing from the
            /// result does not change the day, though the entry objects are shared.
            /// </summary>
            public Dictionary<Guid, TrainingEventAgendaEntry> Agenda
            {
                get
                {
                    if (_agendaItems == null)
                    {
                        _agendaItems = new Dictionary<Guid, TrainingEventAgendaEntry>();

                        if (this.Id.HasValue && !_loaded)
                        {
                            var agenda = BOTrainingAgendaDay.SelectAgendaDayEntries(this.Id.Value);

                            if (agenda != null)
                            {
                                TimeSpan entryStartTime = this.StartTime.Value;

                                foreach (var entry in agenda)
                                {
                                    entry.StartTime = entryStartTime;
                                    this._agendaItems[entry.GridIdentifier] = entry;

                                    entryStartTime = entryStartTime.Add(TimeSpan.FromMinutes(entry.Duration));
                                }
                            }
                        }

                        _loaded = true;
                    }

                    return _agendaItems.Where(x => !x.Value.Removed).OrderBy(x => x.Value.OrderId).ToDictionary(x => x.Value.GridIdentifier, x => x.Value);
                }
            }
            #endregion

            /// <summary>
            /// Drops the cached entries so the next Agenda read reloads them from the database.
            /// </summary>
            protected override void LoadDataFromDatabase(AppUser currentUser)
            {
                _agendaItems = null;
                _loaded = false;
            }


            /// <summary>
            /// Unsaved days have nothing to delete.
            /// </summary>
            internal void Delete(AppUser currentUser)
            {
                if (Id.HasValue)
                    BOTrainingAgendaDay.Delete(Id.Value, currentUser.UserId);
            }

            /// <summary>
            /// A new day that is not active is never written. After the day is saved its Id is used
            /// as every entry's AgendaId. New entries are marked changed so their own save writes
            /// them. The raw dictionary is used, so entries flagged Removed are passed on too, and
            /// an unloaded day saves no entries.
            /// </summary>
            protected override void SaveDataToDatabase(AppUser currentUser)
            {
                if (!this.Id.HasValue && !IsActive)
                    return;

                BOTrainingAgendaDay.Save(this, currentUser.UserId);

                foreach (TrainingEventAgendaEntry entry in (_agendaItems ?? new Dictionary<Guid, TrainingEventAgendaEntry>()).Values)
                {
                    entry.AgendaId = this.Id.Value;
                    if (entry.Id == null) entry.TrackChanges();
                    entry.Save(currentUser);
                }
            }

            /// <summary>
            /// Inactive days return no results. Validation stops after the first entry that yields
            /// any result, so at most one entry's results are reported.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(ProtocolTypeModel protocol, ValidationContext validationContext, Mandator mandator)
            {

                List<ValidationResult> validationResults = new List<ValidationResult>();

                if (!IsActive) return validationResults;

                if (Agenda != null && Agenda.Count > 0)
                {
                    foreach (var entry in Agenda.Values)
                    {
                        validationResults.AddRange(entry.Validate(protocol, validationContext, mandator));
                        if (validationResults.Count > 0) break;
                    }
                }

                return validationResults;
            }
        }


        [Serializable]
        public partial class TrainingEventAgendaEntry : AbstractModelBase<Guid>
        {
            /// <summary>
            /// New entries start at one duration unit (45 minutes) with no Id. ResetChanges keeps
            /// construction from counting as a change; SaveDataToDatabase calls TrackChanges to
            /// force the first save.
            /// </summary>
            public TrainingEventAgendaEntry(AgendaType type)
            {
                _duration = (int)DURATION_UNIT;
                _type = type;
                this.Id = null;
                ResetChanges();
            }

            public void TrackChanges()
            {
                this.ChangeDetected();
            }

            #region Properties
            public Guid AgendaId
            {
                get
                {
                    return _agendaId;
                }
                set
                {
                    _agendaId = value;
                }
            }

            /// <summary>
            /// The in-memory dictionary key, independent of the database Id, so unsaved entries can
            /// be told apart.
            /// </summary>
            public Guid GridIdentifier
            {
                get
                {
                    return _tempId;
                }
            }

            public const float DURATION_UNIT = 45f;

            #endregion
            #region Fields
            TimeSpan _startTime;
            int _duration;
            string _topic;
            Guid? _topic_id;
            string _content;
            Guid? _content_id;
            string _target;
            string _competence;
            string _method;
            string _media;
            bool _isScoreable;
            float _courseUnits;
            int _orderId;
            Guid _agendaId;

            /// <summary>
            /// A fresh value is created for each instance.
            /// </summary>
            private Guid _tempId = Guid.NewGuid();
            AgendaType _type;
            private bool _removed;
            #endregion
        }
    }
}
