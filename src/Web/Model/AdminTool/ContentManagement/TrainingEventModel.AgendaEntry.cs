/*
 * Maps one row of a training's agenda to an editable entry object, checks it, and saves it. It
 * also mails notices when rooms are booked for or cancelled from a training. ConvertFromDataRow
 * builds an entry from a DataRow and reads only the columns that row contains. After that, the
 * property setters call ChangeDetected only when a value really changes. Duration drives the
 * derived end time and course units. Validate collects every rule failure for the entry's type and
 * the protocol instead of stopping at the first one. The two mail methods in SaveProcess read the
 * shared static training and user fields, build a booking context with an ICS attachment, and log
 * any failure instead of throwing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.DataAccess;
using WELRODOR.Utils;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    public partial class TrainingEventModel : ItemModel, ICloneable, IRelatedAuthorization, IAuthorized
    {
        public partial class TrainingEventAgendaEntry : AbstractModelBase<Guid>
        {
            /// <summary>
            /// Names of the DataRow columns that ConvertFromDataRow reads. Some of them are also
            /// used as keys when an entry is written back out.
            /// </summary>
            public class Columns
            {
                #region colum names      
                public readonly static String Id = "id";
                public readonly static String AgendaId = "agendaDay_id";
                public readonly static String OrderId = "orderId";
                public readonly static String Duration = "duration";
                public readonly static String Type = "type";
                public readonly static String TopicId = "topic_id";
                public readonly static String Topic = "topic";
                public readonly static String ContentId = "content_id";
                public readonly static String Competence = "competence";
                public readonly static String Content = "content";
                public readonly static String Target = "target";
                public readonly static String Method = "method_codeKey";
                public readonly static String Media = "media";
                public readonly static String IsScoreable = "isScoreable";
                public readonly static String StartTime = "startTime";
                public readonly static String EndTime = "endTime";
                public readonly static String Score = "score";
                /// <summary>
                /// N2023-01-06-0B - course units instead of Education Time
                /// </summary>
                public readonly static String EducationTime = "educationTime";
                public readonly static String CourseUnits = "courseunits";
                public readonly static string GridIdentifier = "gridIdenditifier";
                public readonly static string ChangedState = "hasChanged"; 
                #endregion
            }

            /// <summary>
            /// Kinds of agenda entry. Validate applies different required fields to each kind, and
            /// an entry of type pause is never scorable.
            /// </summary>
            public enum AgendaType
            {
                template,
                manual,
                pause,
                welcome,
                farewell,
            }

            /// <summary>
            /// Returns null for a null row. Otherwise each field is filled only when its column
            /// exists in the row's table, so partial result sets work and absent fields keep their
            /// defaults. Text columns turn DBNull into an empty string.
            /// </summary>
            public static TrainingEventAgendaEntry ConvertFromDataRow(DataRow row)
            {
                TrainingEventAgendaEntry entr = null;
                if (row != null)
                {
                    // Starts as manual; the Type column, if present, overrides this below.
                    entr = new TrainingEventAgendaEntry(AgendaType.manual);

                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Id))
                    {
                        // Id stays null when the column is DBNull. SaveDataToDatabase treats an
                        // entry without an Id as a new row.
                        entr.Id = CommonHelper.GetGuidNullable(row[TrainingEventAgendaEntry.Columns.Id]);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.GridIdentifier))
                    {
                        // The grid identifier falls back to a fresh Guid when the cell cannot be
                        // read as a Guid, so every loaded entry gets a temporary key.
                        entr._tempId = CommonHelper.GetGuid(row[TrainingEventAgendaEntry.Columns.GridIdentifier], Guid.NewGuid());
                    }

                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Type))
                    {
                        entr._type = CommonHelper.ParseEnum<AgendaType>(row[TrainingEventAgendaEntry.Columns.Type].ToString(), true);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.TopicId))
                    {
                        entr._topic_id = CommonHelper.GetGuidNullable(row[TrainingEventAgendaEntry.Columns.TopicId]);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.ContentId))
                    {
                        entr._content_id = CommonHelper.GetGuidNullable(row[TrainingEventAgendaEntry.Columns.ContentId]);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Competence))
                    {
                        entr._competence = row[TrainingEventAgendaEntry.Columns.Competence] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Competence].ToString()
                            : string.Empty;
                    }

                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Duration))
                    {
                        // Uses DurationNoTrack so loading does not mark the entry as changed,
                        // while course units are still worked out from the stored duration. A
                        // missing or unreadable value becomes 0.
                        entr.DurationNoTrack = CommonHelper.GetInt(row[TrainingEventAgendaEntry.Columns.Duration], 0);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.OrderId))
                    {
                        // -1 is the fallback when the order cell cannot be read as an integer.
                        entr._orderId = CommonHelper.GetInt(row[TrainingEventAgendaEntry.Columns.OrderId], -1);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Content))
                    {
                        entr._content = row[TrainingEventAgendaEntry.Columns.Content] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Content].ToString()
                            : string.Empty;
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.IsScoreable))
                    {
                        // An unreadable scoreable flag defaults to true. IsScorable still reports
                        // false for pauses.
                        entr._isScoreable = CommonHelper.GetBool(row[TrainingEventAgendaEntry.Columns.IsScoreable], true);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Media))
                    {
                        entr._media = row[TrainingEventAgendaEntry.Columns.Media] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Media].ToString()
                            : string.Empty;
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Method))
                    {
                        entr._method = row[TrainingEventAgendaEntry.Columns.Method] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Method].ToString()
                            : string.Empty;
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.StartTime))
                    {
                        // A null start time becomes TimeSpan.Zero, that is, midnight.
                        entr._startTime = DbUtil.GetColumnValue(row, TrainingEventAgendaEntry.Columns.StartTime, TimeSpan.Zero);
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Target))
                    {
                        entr._target = row[TrainingEventAgendaEntry.Columns.Target] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Target].ToString()
                            : string.Empty;
                    }
                    if (row.Table.Columns.Contains(TrainingEventAgendaEntry.Columns.Topic))
                    {
                        entr._topic = row[TrainingEventAgendaEntry.Columns.Topic] != DBNull.Value
                            ? row[TrainingEventAgendaEntry.Columns.Topic].ToString()
                            : string.Empty;
                    }
                }
                return entr;
            }

            #region CC-This is overridden to prevent presave 

            #region Loading/Saving
            /// <summary>
            /// Always throws. Entries are loaded only as rows of their training's agenda through
            /// ConvertFromDataRow.
            /// </summary>
            protected override void LoadDataFromDatabase(AppUser currentUser)
            {
                throw new Exception("Loading single Entry not allwed du of TrainingEvent");
            }

            protected override void SaveDataToDatabase(AppUser currentUser)
            {
                // Read before Save runs, so the logged action reflects whether the entry had an Id
                // before it was persisted.
                var newRow = !Id.HasValue;

                // The same Save call handles new, edited and removed entries. The only branching
                // here is in which action gets logged afterwards.
                BOTrainingAgenda.BOTrainingAgendaDayEntry.Save(this, currentUser.UserId);

                // A new entry is logged as created even if it is also flagged Removed.
                if (newRow)
                {
                    currentUser.LogAction(EnumAction.ActNewTrainingAgendaEntry, "New training agenda entry created.");
                }
                else
                {
                    if (Removed)
                    {
                        currentUser.LogAction(EnumAction.ActDeleteTrainingAgendaEntry, String.Format("Training agenda entry '{0}' deleted.", Id.Value.ToString()));
                    }
                    else
                    {
                        currentUser.LogAction(EnumAction.ActEditTrainingAgendaEntry, String.Format("Training agenda entry '{0}' edited.", Id.Value.ToString()));
                    }
                }
            }
            #endregion Loading/Saving 

            #endregion CC-This is overridden to prevent presave 

            /// <summary>
            /// Only setting this to true records a change. Clearing the flag leaves the change
            /// state as it was.
            /// </summary>
            public bool Removed
            {
                get
                {
                    return _removed;
                }
                set
                {
                    _removed = value;
                    if (value)
                    {
                        this.ChangeDetected();
                    }
                }
            }

            /// <summary>
            /// Read-only. The type is fixed by the constructor or by ConvertFromDataRow.
            /// </summary>
            public AgendaType Type
            {
                get
                {
                    return _type;
                }
            }

            /// <summary>
            /// Adds the duration in minutes to the start's minutes and lets TimeSpan normalise the
            /// result. For example, a 09:30 start with a 90-minute duration gives new TimeSpan(9,
            /// 120, 0), which is 11:30. A 23:00 start with 120 minutes gives 25:00, which Validate
            /// rejects.
            /// </summary>
            public TimeSpan EndTime
            {
                get
                {
                    var endTime = new TimeSpan(StartTime.Hours, StartTime.Minutes + _duration, StartTime.Seconds);

                    return endTime;
                }
            }

            /// <summary>
            /// The setter is internal and records no change, so rescheduling entries does not by
            /// itself make them dirty.
            /// </summary>
            public TimeSpan StartTime
            {
                get
                {
                    return _startTime;
                }
                internal set
                {
                    _startTime = value;
                }
            }

            /// <summary>
            /// Records a change only when the new position differs, but the value is stored in
            /// either case.
            /// </summary>
            public int OrderId
            {
                get
                {
                    return _orderId;
                }
                set
                {
                    if (_orderId != value)
                    {
                        ChangeDetected();
                    }
                    _orderId = value;
                }
            }

            /// <summary>
            /// N2023-01-06-0A - unification of credits
            /// </summary>
            public float? CourseUnits
            {
                // Returns null for entries that are not scorable, so pauses and unscored entries
                // contribute no units. The stored value is kept and shows again if scoring is
                // switched back on.
                get
                {
                    if (IsScorable)
                    {
                        return _courseUnits;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Alias of CourseUnits under the credit-points name.
            /// </summary>
            public float? CreditPoints
            {
                get { return CourseUnits; }
            }
            


            /// <summary>
            /// Formats the duration only for scorable entries and returns null otherwise, matching
            /// CourseUnits.
            /// </summary>
            public string EducationTime
            {
                get
                {
                    if (IsScorable)
                    {
                        return CommonHelper.GetDurationString(Duration,true);
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            /// <summary>
            /// Pauses always read as not scorable, whatever the stored flag says. The setter
            /// ignores writes for pauses, so their flag never changes.
            /// </summary>
            public bool IsScorable
            {
                get
                {
                    return this.Type != AgendaType.pause && _isScoreable;
                }
                set
                {
                    if (this.Type != AgendaType.pause)
                    {
                        if (_isScoreable != value)
                        { 
                            this.ChangeDetected();
                        }
                        _isScoreable = value;
                    }
                }
            }

            /// <summary>
            /// Like the other text and id setters below, this one calls ChangeDetected only on a
            /// real difference, using ordinal string or Guid? equality, and then stores the value.
            /// </summary>
            public string Content
            {
                get
                {
                    return _content;
                }
                set
                {
                    if (_content != value)
                    {
                        this.ChangeDetected();
                    }
                    _content = value;
                }
            }
            public string Method
            {
                get
                {
                    return _method;
                }
                set
                {
                    if (_method != value)
                    {
                        this.ChangeDetected();
                    }
                    _method = value;
                }
            }
            public Guid? ContentId
            {
                get
                {
                    return _content_id;
                }
                set
                {
                    if (_content_id != value)
                    {
                        this.ChangeDetected();
                    }
                    _content_id = value;
                }
            }
            public string Target
            {
                get
                {
                    return _target;
                }
                set
                {
                    if (_target != value)
                    {
                        this.ChangeDetected();
                    }
                    _target = value;
                }
            }
            public string Competence
            {
                get
                {
                    return _competence;
                }
                set
                {
                    if (_competence != value)
                    {
                        this.ChangeDetected();
                    }
                    _competence = value;
                }
            }
            public string Media
            {
                get
                {
                    return _media;
                }
                set
                {
                    if (_media != value)
                    {
                        this.ChangeDetected();
                    }
                    _media = value;
                }
            }
            public string Topic
            {
                get 
                {
                    return _topic;
                }
                set
                {
                    if (_topic != value)
                    {
                        this.ChangeDetected();
                    }
                    _topic = value;
                }
            }
            public Guid? TopicId
            {
                get
                {
                    return _topic_id;
                }
                set
                {
                    if (_topic_id != value)
                    {
                        this.ChangeDetected();
                    }
                    _topic_id = value;
                }
            }

            /// <summary>
            /// Checks for a change against the old duration first, then delegates to
            /// DurationNoTrack, which stores the value and recomputes course units.
            /// </summary>
            public int Duration
            {
                get
                {
                    return _duration;
                }
                set
                {
                    if (_duration != value)
                    {
                        this.ChangeDetected();
                    }
                    this.DurationNoTrack = value;
                }
            }

            /// <summary>
            /// Setter-only, so the duration can be set during loading without change tracking. It
            /// keeps _courseUnits in step with every duration assignment.
            /// </summary>
            private int DurationNoTrack
            {
                set
                {
                    _duration = value;

                    /// N2023-01-06-0A - unification of credits
                    var courseUnits = CalculateCourseUnits(value.ToString());
                    // When parsing yields no number, the previous course units are kept rather
                    // than cleared.
                    if (courseUnits != null)
                        _courseUnits = courseUnits.Value;
                }
            }

            /// <summary>    
            /// 5-12-2022-0A - 45 minutes are one unit
            /// </summary>
            /// <param name="duration"></param>
            /// <returns></returns>            
            public static float? CalculateCourseUnits(string duration)
            {
                // Returns null for a null, empty or non-numeric string. Otherwise the minutes are
                // divided by DURATION_UNIT and truncated to one decimal place. With the 45-minute
                // unit from the summary, 100 minutes gives 2.222, then 22.22, cast to 22, so 2.2.
                // Likewise 89 minutes gives 1.977, so 1.9, because the cast truncates rather than
                // rounds. Parsing uses the current culture.
                float? credits = null;
                float value;
                if (!string.IsNullOrEmpty(duration))
                {
                    if (float.TryParse(duration, out value))
                    {
                        credits = value / DURATION_UNIT; // one unit
                        credits = (int)(credits * 10) / 10f; // one decimal place
                    }
                }
                return credits;
            }

            /// <summary>
            /// Same result as CalculateCourseUnits, kept under the credit-points name.
            /// </summary>
            public static float? CalculateCreditPoints(string duration)
            {
                return CalculateCourseUnits(duration);
            }

            /// <summary>
            /// Member names attached to each ValidationResult, so an error can be tied to the field
            /// it concerns.
            /// </summary>
            public enum ValidationProperties
            {
                Duration,
                Media,
                Method,
                Topic,
                Content,
                Target
            }

            /// <summary>
            /// Returns an empty list when the entry passes. Otherwise it returns one result for
            /// each failed rule. The end-time check applies to every type. The media and method
            /// checks apply only when a protocol is given and the entry is not a pause, welcome or
            /// farewell. The remaining checks depend on whether the entry is a template or manual
            /// entry.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(ProtocolTypeModel protocol, ValidationContext validationContext, Mandator mandator)
            {
                var errorList = new List<ValidationResult>();

                // Catches agendas running past midnight. A 22:30 start with 120 minutes gives
                // 24:30, which is 24.5 hours and fails.
                if (this.EndTime.TotalHours > 24)
                {
                    errorList.Add(new ValidationResult(
                        mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.EndDateOverflow"),
                        new List<string> { ValidationProperties.Duration.ToString() }));
                }

                if (protocol != null
                    && this.Type != AgendaType.pause
                    && this.Type != AgendaType.welcome
                    && this.Type != AgendaType.farewell)
                {
                    // Reads the fields directly, so an empty string and a null value both count as
                    // missing.
                    if (protocol.MediaEntryRequired && string.IsNullOrEmpty(_media))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.MediaMandatory"),
                            new List<string> { ValidationProperties.Media.ToString() }));
                    }
                    if (protocol.MethodEntryRequired && string.IsNullOrEmpty(_method))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.MethodMandatory"),
                            new List<string> { ValidationProperties.Method.ToString() }));
                    }
                }

                if (this.Type == AgendaType.template)
                {
                    // A template entry needs a real topic and content reference. Guid.Empty counts
                    // as missing just as null does.
                    if (!this.TopicId.HasValue || (this.TopicId.HasValue && this.TopicId.Value == Guid.Empty))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.TopicMandatory"),
                            new List<string> { ValidationProperties.Topic.ToString() }));
                    }

                    if (!this.ContentId.HasValue || (this.ContentId.HasValue && this.ContentId.Value == Guid.Empty))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.ContentMandatory"),
                            new List<string> { ValidationProperties.Content.ToString() }));
                    }
                }

                if (this.Type == AgendaType.manual)
                {
                    // Manual entries carry free text instead of a content reference, so the text
                    // itself is required. The error is reported under the same Content member as
                    // for templates.
                    if (string.IsNullOrEmpty(this.Content))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.ContentMandatory"),
                            new List<string> { ValidationProperties.Content.ToString() }));
                    }

                    // Without a protocol this check is skipped, so a target is required only when
                    // the protocol makes manual points scorable.
                    if (protocol != null && protocol.ManualAgendaPointScorable)
                    {
                        if (string.IsNullOrEmpty(this.Target))
                        {
                            errorList.Add(new ValidationResult(
                                mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.TargetMandatory"),
                                new List<string> { ValidationProperties.Target.ToString() }));
                        }
                    }

                    // Either a topic reference or a free-text topic is enough. Unlike the template
                    // check, a TopicId of Guid.Empty counts as present here.
                    if (!this.TopicId.HasValue && string.IsNullOrEmpty(this.Topic))
                    {
                        errorList.Add(new ValidationResult(
                            mandator.ResourceString("AdminTool.Inhalt.Trainings.TrainingAgendaEntry.Validation.Error.TopicMandatory"),
                            new List<string> { ValidationProperties.Topic.ToString() }));
                    }
                }

                return errorList;
            }
        }

        public partial class SaveProcess
        {
            /// <summary>
            /// Static state shared by both mail methods. It must hold the training being saved
            /// before either method runs, and any concurrent use sees the same values.
            /// </summary>
            private static TrainingEventModel _currentTraining;
            /// <summary>
            /// Supplies the mandator, user id and language for the mail context and the recipient.
            /// </summary>
            private static AppUser _user;

            #region Email Versand

            /// <summary>
            /// Sends one notice listing the newly booked rooms, with a calendar publish attachment.
            /// Any exception, including one caused by a training without a location, is logged and
            /// not rethrown, so callers never see mail failures.
            /// </summary>
            private static void SendMailRoomBookings(List<Guid> newRooms)
            {
                try
                {
                    var emailcode = "Training.BookedRooms";

                    string newRoomList = "";
                    foreach (Guid i in newRooms)
                    {
                        DataRow r = Veldabex.BizObjects.BOTrainingLocations.GetTrainingLocationRoom(i);
                        // Rooms whose lookup row has an empty id are left out, and the separator
                        // is added only between names that are kept.
                        if(!string.IsNullOrEmpty(r["id"].ToString()))
                        {
                            if(newRoomList.Length > 0)
                            {
                                newRoomList += ", ";
                            }
                            // The learner-facing title wins whenever it is neither null nor empty;
                            // otherwise the internal title is used. For example, rooms "A" and "B"
                            // produce "A, B".
                            newRoomList += r.IsNull("titleForLearners") || string.IsNullOrEmpty(r["titleForLearners"].ToString()) ? r["title"].ToString() : r["titleForLearners"].ToString();
                        }
                    }

                    // Requires the training to have a location. Value throws when it is null, and
                    // that exception is caught below.
                    DataRow tr = Veldabex.BizObjects.BOTrainingLocations.GetTrainingLocation(_currentTraining.TrainingLocationID.Value);
                    TrainingActionContextData data = new TrainingActionContextData() { Title = string.IsNullOrEmpty(_currentTraining.TitleForLearners) ? _currentTraining.Title : _currentTraining.TitleForLearners, StartDate = _currentTraining.StartDate, EndDate = _currentTraining.EndDate, BufferBefore = _currentTraining.BufferBefore, BufferAfter = _currentTraining.BufferAfter, Location = string.IsNullOrEmpty(tr["titleForLearners"].ToString()) ? tr["title"].ToString() : tr["titleForLearners"].ToString(), ExternalLink = _currentTraining.ExternalLink, ExternalLinkLabel = _currentTraining.ExternalLinkLabel, IsWaitingListAutomaticallyAdvanced = _currentTraining.IsWaitingListAutomaticallyAdvanced };

                    // Parking details for the hotels and for the training location go into the
                    // context so the mail template can fill them in.
                    var hotelParking = BOTrainingAction.GetHotelParkingLocations(_currentTraining.Id, _user.Mandator, _currentTraining.Hotels);
                    var trainingParking = BOTrainingAction.GetTrainingParkingLocations(WELRODOR.Utils.CommonHelper.GetGuid(tr["parkingAddress_id"]));

                    ITrainingBookingContext contextData = new TrainingBookingContext(data, newRoomList, hotelParking, trainingParking, _currentTraining.TrainingLocationID.Value, _user.Mandator.Id, _user.UserId, "", "", null, _currentTraining.Id, _currentTraining.OrganizerId);
                    MessagePlaceholderCombiner<ITrainingBookingContext> replacer = new MessagePlaceholderCombiner<ITrainingBookingContext>(contextData, new TrainingBookingMailFactory(), new ActionExecutingUser());

                    // ICS
                    string alternateContentType = null;
                    string alternateViewString = null;
                    // PUBLISH marks the attached calendar item as a new or updated appointment.
                    ICSNotification ics = BOTrainingLocations.CreateICSNotificationStrings(_user, AppointmentMailsICS.Method.PUBLISH, _currentTraining.TrainingLocationID.Value, itemContext: contextData);
                    alternateContentType = ics.AlternateViewMIME;
                    alternateViewString = ics.AlternateViewContents;

                    var mailSender = new CoordinatedMailSender(emailcode, contextData, replacer);
                    // The recipient carries only the user's language id. Who actually receives the
                    // mail is settled by the mail sender and the email code.
                    MailRecipient val = new MailRecipient() { LanguageId = _user.LanguageId };
                    mailSender.SendEmail(val, null, null, alternateContentType, alternateViewString);
                }
                catch(Exception e)
                {
                    log.Error(e);
                }
            }

            /// <summary>
            /// Counterpart of SendMailRoomBookings for cancelled rooms. The location is passed in
            /// rather than read from the training, the parking fields are empty, and the calendar
            /// item uses CANCEL. Failures are logged, not thrown.
            /// </summary>
            private static void SendMailRoomsCanceled(List<Guid> canceledRooms, Guid? location_id)
            {
                try
                {
                    var emailcode = "Training.CanceledRooms";

                    string canceledRoomList = string.Empty;
                    foreach (Guid i in canceledRooms)
                    {
                        // The separator is added before the room is looked up. Unlike the booking
                        // mail, every id produces a name, so no empty entries appear between
                        // separators.
                        if (canceledRoomList.Length > 0)
                        {
                            canceledRoomList += ", ";
                        }
                        DataRow r = Veldabex.BizObjects.BOTrainingLocations.GetTrainingLocationRoom(i);
                        canceledRoomList += r.IsNull("titleForLearners") || string.IsNullOrEmpty(r["titleForLearners"].ToString()) ? r["title"].ToString() : r["titleForLearners"].ToString();
                    }

                    // The cast throws when location_id is null. The catch below logs that
                    // exception, and no mail is sent.
                    DataRow tr = Veldabex.BizObjects.BOTrainingLocations.GetTrainingLocation((Guid)location_id);
                    TrainingActionContextData data = new TrainingActionContextData() { Title = string.IsNullOrEmpty(_currentTraining.TitleForLearners) ? _currentTraining.Title : _currentTraining.TitleForLearners, StartDate = _currentTraining.StartDate, EndDate = _currentTraining.EndDate, BufferBefore = _currentTraining.BufferBefore, BufferAfter = _currentTraining.BufferAfter, Location = string.IsNullOrEmpty(tr["titleForLearners"].ToString()) ? tr["title"].ToString() : tr["titleForLearners"].ToString(), ExternalLink = _currentTraining.ExternalLink, ExternalLinkLabel = _currentTraining.ExternalLinkLabel, IsWaitingListAutomaticallyAdvanced = _currentTraining.IsWaitingListAutomaticallyAdvanced };

                    ITrainingBookingContext contextData = new TrainingBookingContext(data, canceledRoomList, string.Empty, string.Empty, (Guid)location_id, _user.Mandator.Id, _user.UserId, "", "", null, _currentTraining.Id, _currentTraining.OrganizerId);
                    MessagePlaceholderCombiner<ITrainingBookingContext> replacer = new MessagePlaceholderCombiner<ITrainingBookingContext>(contextData, new TrainingBookingMailFactory(), new ActionExecutingUser());

                    // ICS
                    string alternateContentType = null;
                    string alternateViewString = null;
                    // CANCEL tells calendar clients to remove the appointment for these rooms.
                    ICSNotification ics = BOTrainingLocations.CreateICSNotificationStrings(_user, AppointmentMailsICS.Method.CANCEL, location_id.Value, itemContext: contextData);
                    alternateContentType = ics.AlternateViewMIME;
                    alternateViewString = ics.AlternateViewContents;

                    var mailSender = new CoordinatedMailSender(emailcode, contextData, replacer);
                    MailRecipient val = new MailRecipient() { LanguageId = _user.LanguageId };
                    mailSender.SendEmail(val, null, null, alternateContentType, alternateViewString);
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            } 

            #endregion
        }
    }
}
