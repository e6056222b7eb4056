/*
 * Fills a caller-supplied dictionary of mail placeholder values for one training event, drawing on
 * the context's training model row, the involved app users and several business-object lookups.
 * FillPlaceholders is the entry point. It first picks the user whose names, language and resources
 * drive formatting, then writes simple values directly. Most other groups run in their own try
 * block, so a failing lookup only logs a warning and leaves the other groups in place. The
 * external-link flags are computed once per instance and cached in nullable fields. The virtual
 * session link is filled only when the caller has put an empty entry for it, and for cancel
 * actions that path deletes stored session codes instead of writing a link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.PlaceholderFormatters;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.VirtualClassRoom;
using Veldabex.DataAccess;
using Veldabex.Web.UI;
using log4net;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    /// <summary>
    /// ComVisible(true) exposes this public class to COM clients as well as to .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class TrainingModelPlaceholderFiller : IPlaceholderFiller
    {
        /// <summary>
        /// Source of all training data read below; the constructor guarantees it is non-null and
        /// that its TrainingModel is non-null with a non-empty Id.
        /// </summary>
        private readonly ITrainingModelContext _context;
        private readonly IActionExecutingUser _executingUser;
        /// <summary>
        /// Column names in the training model's FullData row that hold the external training URL
        /// and its optional display text.
        /// </summary>
        private const string EXTERNALLINK = "externalLink";
        private const string EXTERNALLINKLABEL = "externalLinkLabel";
        /// <summary>
        /// Lazy caches for the two HasExternalTrainingLink properties: null means not yet computed;
        /// once set, the value holds for the lifetime of this instance.
        /// </summary>
        private bool? _hasExternalTrainingLink;
        private bool? _hasExternalTrainingLinkLabel;

        /// <summary>
        /// Returns the same list instance held in the field, so a caller that changes the list
        /// changes what this filler reports.
        /// </summary>
        public List<string> PlaceholdersFilled => _placeholdersFilled;

        /// <summary>
        /// Readonly only stops the field from being reassigned; the list's contents can still be
        /// changed through PlaceholdersFilled.
        /// </summary>
        private readonly List<string> _placeholdersFilled = new List<string> { PlaceHolderKeys.Seminar, PlaceHolderKeys.RoomBooking, PlaceHolderKeys.CurrentDate, PlaceHolderKeys.StartDate, PlaceHolderKeys.EndDate, PlaceHolderKeys.Startdatebuffer,
                                                                                PlaceHolderKeys.Enddatebuffer, PlaceHolderKeys.Tag, PlaceHolderKeys.ParticipantNotes, PlaceHolderKeys.OrganisationalNotes, PlaceHolderKeys.StartDateOnly,
                                                                                PlaceHolderKeys.EndDateOnly, PlaceHolderKeys.DateRange, PlaceHolderKeys.DateRangeFormatted,
                                                                                PlaceHolderKeys.Location, PlaceHolderKeys.Room, PlaceHolderKeys.UserExpectations,
                                                                                PlaceHolderKeys.Overnightstay, PlaceHolderKeys.Creditpoints, PlaceHolderKeys.Trainer,
                                                                                PlaceHolderKeys.ContactPersons, PlaceHolderKeys.Benefit, PlaceHolderKeys.Contents,
                                                                                PlaceHolderKeys.Target, PlaceHolderKeys.Participants,
                                                                                PlaceHolderKeys.VirtualSessionLink, PlaceHolderKeys.Trainersnames, PlaceHolderKeys.Reason,
                                                                                PlaceHolderKeys.Mediatype, PlaceHolderKeys.User, PlaceHolderKeys.Firstname, PlaceHolderKeys.Lastname, PlaceHolderKeys.Description,
                                                                                PlaceHolderKeys.Webinarlink};


        /// <summary>
        /// One logger shared by all instances and by the static GetVirtualSessionLink.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(TrainingModelPlaceholderFiller));

        /// <summary>
        /// Only the context is validated; executingUser is stored as given and may be null.
        /// </summary>
        public TrainingModelPlaceholderFiller(ITrainingModelContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // FillPlaceholders reads TrainingModel and its Id throughout, so a missing model or a
            // Guid.Empty id is rejected here instead of failing later.
            if (context.TrainingModel == null || context.TrainingModel.Id == Guid.Empty)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", "context");
            }
            _context = context;
            _executingUser = executingUser;
        }

        /// <summary>
        /// Writes through the dictionary indexer, so existing keys are overwritten and missing ones
        /// are added. The recipient supplies the language for DateRangeFormatted and is a fallback
        /// user for the virtual session link.
        /// </summary>
        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            var mandator = BOMandator.GetMandator(_context.MandatorId);
            AppUser executingAppUser = AppUser.Get(_context.ExecutingUserId, false);
            AppUser affectedAppUser = null;
            if (_context.AffectedUserId != null)
            {
                affectedAppUser = AppUser.Get((int)_context.AffectedUserId, true);
            }
            // When AffectedUserId is set, names, language and mandator resources come from that
            // user; otherwise they come from the executing user.
            AppUser placeholderAppUser = affectedAppUser ?? executingAppUser;
            
            if (placeholderAppUser != null)
            {
                // Produces "Name (DescUserCn)" from the chosen user.
                placeholderValues[PlaceHolderKeys.User] = placeholderAppUser.Name + " (" + placeholderAppUser.DescUserCn + ")";
                placeholderValues[PlaceHolderKeys.Firstname] = placeholderAppUser.Firstname;
                placeholderValues[PlaceHolderKeys.Lastname] = placeholderAppUser.Lastname;
            }

            // A trainer string from the context takes priority; the trainer-table block further
            // down fills Trainer only when this is empty.
            if (!string.IsNullOrEmpty(_context.Trainer))
            {
                placeholderValues[PlaceHolderKeys.Trainer] = _context.Trainer;
            }

            placeholderValues[PlaceHolderKeys.Seminar] = _context.TrainingModel.Title;
            // RoomBooking receives the same training title as Seminar.
            placeholderValues[PlaceHolderKeys.RoomBooking] = _context.TrainingModel.Title;
            // The date placeholders use a Localization built from the chosen user's language and
            // mandator resources; CurrentDate uses the database time, not the local clock.
            placeholderValues[PlaceHolderKeys.CurrentDate] = DateRangeFormatter.FormatDateRange(Database.GetDatabaseTime(), null, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateOnlyFormat);
            placeholderValues[PlaceHolderKeys.StartDate] = DateRangeFormatter.FormatDateRange(_context.TrainingModel.StartDate, null, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateTimeFormat);
            placeholderValues[PlaceHolderKeys.EndDate] = DateRangeFormatter.FormatDateRange(_context.TrainingModel.EndDate, null, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateTimeFormat);
            // Buffers that are null render as "0".
            placeholderValues[PlaceHolderKeys.Startdatebuffer] = (_context.TrainingModel.BufferBefore ?? 0).ToString();
            placeholderValues[PlaceHolderKeys.Enddatebuffer] = (_context.TrainingModel.BufferAfter ?? 0).ToString();
            placeholderValues[PlaceHolderKeys.Tag] = _context.TrainingModel.Tag;

            // The column check covers rows that lack the column, and IsNull skips DBNull values;
            // in either case the key is left as the caller had it.
            if (_context.TrainingModel.FullData.Table.Columns.Contains("hintsForParticipants") && !_context.TrainingModel.FullData.IsNull("hintsForParticipants"))
            {
                placeholderValues[PlaceHolderKeys.ParticipantNotes] = _context.TrainingModel.FullData["hintsForParticipants"].ToString();
            }

            if (_context.TrainingModel.FullData.Table.Columns.Contains("organizationalInfo") && !_context.TrainingModel.FullData.IsNull("organizationalInfo"))
            {
                placeholderValues[PlaceHolderKeys.OrganisationalNotes] = _context.TrainingModel.FullData["organizationalInfo"].ToString();
            }
            // These keys share one try block. If one assignment throws, the keys after it in the
            // block are not written, but the ones before it keep their values.
            try
            {
                // GetDateWithBuffer receives the before-buffer with -1 and the after-buffer with
                // 1, and the results are shown date-only. DateRange below uses the unbuffered
                // start and end.
                placeholderValues[PlaceHolderKeys.StartDateOnly] = DateRangeFormatter.FormatDateRange(_context.TrainingModel.StartDate.GetDateWithBuffer(_context.TrainingModel.BufferBefore, -1), null, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateOnlyFormat);
                placeholderValues[PlaceHolderKeys.EndDateOnly] = DateRangeFormatter.FormatDateRange(_context.TrainingModel.EndDate.GetDateWithBuffer(_context.TrainingModel.BufferAfter, 1), null, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateOnlyFormat);
                placeholderValues[PlaceHolderKeys.DateRange] = DateRangeFormatter.FormatDateRange(_context.TrainingModel.StartDate, _context.TrainingModel.EndDate, new Localization(placeholderAppUser.LanguageId, placeholderAppUser.Mandator.ResourceString).ShortDateTimeFormat);
                // Unlike the other date keys, DateRangeFormatted is localized with the recipient's
                // language through the mandator's resource string format.
                placeholderValues[PlaceHolderKeys.DateRangeFormatted] = PlaceholderFormatterFactory.GetPlaceholderFormatter(MailPlaceholderFormatterTypes.DateRangePlaceholderFormatter, new ResourceStringFormat(mandator.ResourceStringFormat))
                    .FormatPlaceholderValue(recipient.LanguageId, _context.TrainingModel.StartDate, _context.TrainingModel.EndDate);
                // Webinarlink is set only when the externalLink column holds non-whitespace text,
                // and its value is then an HTML anchor.
                if (HasExternalTrainingLink)
                {
                    placeholderValues[PlaceHolderKeys.Webinarlink] = GetExternalTrainingLink();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {startDateOnly}, {endDateOnly}, {dateRangeFormatted} or {webinarlink}", ex);
            }

            try
            {
                // The empty value is written first so the key exists as "" if reading the location
                // column throws.
                placeholderValues[PlaceHolderKeys.Location] = "";
                placeholderValues[PlaceHolderKeys.Location] = _context.TrainingModel.FullData["location"].ToString();
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {location}", ex);
            }

            try
            {
				//extended avoid null reference exception in mail to administrators
                placeholderValues[PlaceHolderKeys.Room] = "''";
                // If the lookup returns null or throws, Room keeps the two-quote fallback set
                // above.
                DataTable rooms = BOTrainingLocations.GetRoomsForTraining(_context.TrainingModel.Id);

                if (rooms != null)
                {
                    // Each room uses titleForLearners unless it is null or empty, otherwise title,
                    // and the results are joined with ", ". For example, a room with learner title
                    // "Hall 1" and a room with no learner title and title "B2" give "Hall 1, B2".
                    placeholderValues[PlaceHolderKeys.Room] = string.Format("{0}", string.Join(", ", rooms.AsEnumerable().Select((room) => room.IsNull("titleForLearners") || string.IsNullOrEmpty(room["titleForLearners"].ToString()) ? room["title"].ToString() : room["titleForLearners"].ToString())));
                }

            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {room}", ex);
            }

            try
            {
                // Expectations are looked up only for a specific participant; without one, or
                // without a row, the key is left untouched.
                if (_context.ParticipantId != null)
                {
                    DataRow trainingUserExpectation = BOTraining.GetTrainingUserExpectations(_context.TrainingModel.Id, (int)_context.ParticipantId);
                    if (trainingUserExpectation != null)
                    {
                        // DBNull converts to an empty string through ToString, so the result is
                        // the stored text or "".
                        placeholderValues[PlaceHolderKeys.UserExpectations] = string.IsNullOrEmpty(trainingUserExpectation["expectations"].ToString()) ? string.Empty : trainingUserExpectation["expectations"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set placeholder {userExpectations}", ex);
            }

            // SetOvernightPlaceholder catches its own exceptions, so this call needs no
            // surrounding try.
            placeholderValues[PlaceHolderKeys.Overnightstay] = SetOvernightPlaceholder(_context.TrainingModel.Id, placeholderAppUser, _context.ParticipantId);
            
            // MediaType is copied as is and may be null.
            placeholderValues[PlaceHolderKeys.Mediatype] = _context.MediaType;
            try
            {
                // These keys are reset to empty first so that, if a later lookup in this block
                // throws, they exist as empty strings rather than missing or stale. Trainer is
                // reset only when the context supplied none, which preserves the earlier value.
                placeholderValues[PlaceHolderKeys.Creditpoints] = string.Empty;
                if (string.IsNullOrEmpty(_context.Trainer))
                    placeholderValues[PlaceHolderKeys.Trainer] = string.Empty;
                placeholderValues[PlaceHolderKeys.ContactPersons] = string.Empty;
                placeholderValues[PlaceHolderKeys.Benefit] = string.Empty;
                placeholderValues[PlaceHolderKeys.Contents] = string.Empty;
                placeholderValues[PlaceHolderKeys.Target] = string.Empty;
                placeholderValues[PlaceHolderKeys.Participants] = string.Empty;
                // FullData is used when present; only when it is null is the training row selected
                // by mandator and training id.
                var training = _context.TrainingModel.FullData ?? BOTraining.Select(mandator.Id, _context.TrainingModel.Id);

                 // Credit points are looked up only for a positive participant id; otherwise 0 is
                 // formatted.
                 var creditpoints = (_context.ParticipantId != null
                                    && (int)_context.ParticipantId > 0)
                     ? BOCreditPoints.CanUserScoreItem(_context.TrainingModel.Id, (int)_context.ParticipantId)
                     : 0;

                placeholderValues[PlaceHolderKeys.Creditpoints] = CommonHelper.GetDurationString(creditpoints, true);

                string trainers = string.Empty;
                // Builds "First Last, First Last" from the trainer table, inserting the separator
                // only before the second and later names.
                foreach (DataRow trainer in BOTrainers.SelectForTraining(_context.TrainingModel.Id, null, null).Rows)
                {
                    if (trainers.Length > 0)
                        trainers += ", ";
                    trainers += trainer["firstname"].ToString() + " " + (trainer["lastname"]?.ToString());
                }
                if (string.IsNullOrEmpty(_context.Trainer))
                    placeholderValues[PlaceHolderKeys.Trainer] = trainers;

                // A DBNull description becomes an empty string.
                placeholderValues[PlaceHolderKeys.Description] = training["description"] ==
                                                                 DBNull.Value
                    ? string.Empty
                    : training["description"].ToString();


                // Contact persons are written only when the lookup returns a table; an empty table
                // gives just the trailing line break.
                DataTable contact_persons = BOTraining.GetContactPersons(_context.TrainingModel.Id);
                if (contact_persons != null)
                {
                    var lineBreak = Environment.NewLine;
                    // Each person becomes a block: the name if it is not blank after removing
                    // spaces, a phone line with its label, an email line with its label, the
                    // address if not blank, then the country without a line break. Org unit titles
                    // follow on a new line when at least one parsed id is non-empty and differs
                    // from the mandator's NotAssignedOrganisationUnit. Blocks are separated by a
                    // blank line and one line break is appended at the end. For example, name "A
                    // B", phone "123" and country "X" give "A B", the phone label with "123", then
                    // "X".
                    placeholderValues[PlaceHolderKeys.ContactPersons] =
                        string.Join($"{lineBreak}{lineBreak}",
                            contact_persons.AsEnumerable().Select(
                                (contactPerson) =>
                                    new {
                                    contactPerson,
                                    orgUnit_ids = contactPerson.IsNull("orgUnit_Ids")
                                        ? new List<Guid>()
                                        : contactPerson.Field<string>("orgUnit_Ids")
                                        .Split(",".ToArray(), StringSplitOptions.RemoveEmptyEntries)
                                        .Select(id => id.GetGuid(Guid.Empty)).ToList()
                                })
                            .Select(entry => (!string.IsNullOrEmpty(entry.contactPerson.Field<string>("Name").Replace(" ", string.Empty))
                                        ? entry.contactPerson.Field<string>("Name") + lineBreak
                                        : string.Empty) +
                                        (!string.IsNullOrEmpty(entry.contactPerson.Field<string>("phone"))
                                        ? placeholderAppUser.ResourceString("MailTemplate.AdminTool.Placeholder.PhoneShort") + " " +
                                        entry.contactPerson.Field<string>("phone") + lineBreak
                                        : string.Empty) +
                                        (!string.IsNullOrEmpty(entry.contactPerson.Field<string>("email"))
                                        ? placeholderAppUser.ResourceStringWithSeparator("MailTemplate.AdminTool.Placeholder.eMail") + " " +
                                        entry.contactPerson.Field<string>("email") + lineBreak
                                        : string.Empty) +
                                        (!string.IsNullOrEmpty(entry.contactPerson.Field<string>("Address").Replace(" ", string.Empty))
                                        ? entry.contactPerson.Field<string>("Address") + lineBreak
                                        : string.Empty) + entry.contactPerson.Field<string>("Country") +
                                        (entry.orgUnit_ids.Count > 0 && entry.orgUnit_ids.Any(id => id != Guid.Empty && id != mandator.NotAssignedOrganisationUnit)
                                        ? lineBreak + entry.contactPerson.Field<string>("OrgUnit_Titles")
                                        : string.Empty)
                        )) + lineBreak;
                }
                

                // Benefit, Contents, Participants and Target come from the training title row
                // referenced by trainingTitle_id; Benefit maps to the objective column.
                var trainingTitleID = CommonHelper.GetGuid(training["trainingTitle_id"]);

                DataRow trainingTitle = BOTraining.SelectTitle(trainingTitleID);

                placeholderValues[PlaceHolderKeys.Benefit] = trainingTitle["objective"].ToString();
                placeholderValues[PlaceHolderKeys.Contents] = trainingTitle["contents"].ToString();
                placeholderValues[PlaceHolderKeys.Participants] = trainingTitle["participants"].ToString();
                placeholderValues[PlaceHolderKeys.Target] = trainingTitle["target"].ToString();

                // The virtual session link is filled only when the caller pre-seeded the key with
                // null or ""; a missing key or an existing value is left alone.
                if (placeholderValues.ContainsKey(PlaceHolderKeys.VirtualSessionLink) && string.IsNullOrEmpty(placeholderValues[PlaceHolderKeys.VirtualSessionLink]))
                {
                    PopulateVirtualTrainingLink(placeholderValues, recipient, mandator, affectedAppUser, placeholderAppUser, training);
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder creditpoints, trainer, contact persons, benefit, contents, target or participants or virtual sesssion link ", ex);
            }

            try
            {
                // The trainer table is queried again here for a different format: "Last, First"
                // entries joined with "; ". The first name and its comma are omitted when it is
                // empty, so ("Doe","Ann") and ("Roe","") give "Doe, Ann; Roe".
                DataTable _Recipients = BOTrainers.SelectForTraining(_context.TrainingModel.Id, null, null);

                if (_Recipients != null)
                {
                    placeholderValues[PlaceHolderKeys.Trainersnames] = string.Join("; ", _Recipients.AsEnumerable().Select(trainer => trainer.Field<string>("lastName") + (!string.IsNullOrEmpty(trainer.Field<string>("FirstName")) ? ", " + trainer.Field<string>("FirstName") : string.Empty)));
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {trainersnames}", ex);
            }

            // Without a reason in the context, a localized no-reason text from the chosen user's
            // resources is used.
            if (!string.IsNullOrEmpty(_context.Reason))
            {
                placeholderValues[PlaceHolderKeys.Reason] = _context.Reason;
            }
            else
            {
                placeholderValues[PlaceHolderKeys.Reason] = placeholderAppUser.ResourceString("AdminTool.Inhalt.Trainings.UserList.MailSnippet.Body.CANCEL.NoReason");
            }
            // ParticipantsList is copied from the context without a check.
            placeholderValues[PlaceHolderKeys.ParticipantsList] = _context.Participants;
        }

        /// <summary>
        /// Resolves the link in order: a link supplied by a virtual-training context, then a
        /// per-user session link for virtual trainings. For cancel actions it removes the session
        /// codes instead and writes nothing.
        /// </summary>
        private void PopulateVirtualTrainingLink(Dictionary<string, string> placeholderValues, MailRecipient recipient, Mandator mandator, AppUser affectedUser, AppUser placeholderAppUser, DataRow trainingRow)
        {
            // A context that also implements IVirtualTrainingContext and carries a link wins, and
            // no database lookup is made.
            IVirtualTrainingContext virtualContext = _context as IVirtualTrainingContext;
            if (virtualContext != null && !string.IsNullOrEmpty(virtualContext.VirtualSessionLink))
            {
                placeholderValues[PlaceHolderKeys.VirtualSessionLink] = virtualContext.VirtualSessionLink;
                return;
            }
            // When GetBool yields false for the training row, nothing is written and the key keeps
            // its empty value.
            var isVirtual = CommonHelper.GetBool(trainingRow["isVirtual"], false);
            if (isVirtual)
            {
                //if we are dealing with the cancel action, we need to remove the session codes
                if (_context.TrainingActionType == BOTrainingAction.ActionType.CANCEL || _context.TrainingActionType == BOTrainingAction.ActionType.TRAINING_CANCEL)
                {
                    // The cancel path targets the single participant when one is set, otherwise
                    // every id in ParticipantIDList, and returns without writing a link.
                    List<int> participantIds = new List<int>();
                    if (_context.ParticipantId != null)
                    {
                        participantIds.Add((int)_context.ParticipantId);
                    }
                    else
                    {
                        participantIds.AddRange(_context.ParticipantIDList);
                    }
                    //remove the session codes from the database
                    BOTraining.RemoveTrainingEventUserSessionCodes(participantIds, _context.TrainingModel.Id);
                    return;
                }
                else
                {
                    // The user is chosen in order: the context's participant, then the recipient,
                    // then the affected user.
                    int? userId = _context.ParticipantId;

                    if (!userId.HasValue)
                    {
                        userId = recipient.UserId;
                    }
                    if (!userId.HasValue)
                    {
                        userId = affectedUser.UserId;
                    }

                    // When no user is found, only a warning is logged and the key stays empty.
                    if (userId.HasValue)
                    {
                        //the <virtualSessionLink> replacement only points to one user
                        var link = _GetVirtualSessionLink((int)userId, mandator, placeholderAppUser);
                        placeholderValues[PlaceHolderKeys.VirtualSessionLink] = link;
                    }
                    else
                    {
                        log.Warn("no users selected for Training Action!!!");
                    }
                }
            }
        }


        /// <summary>
        /// Reads the externalLink column on first access: true only for a non-null value with
        /// non-whitespace text. Later reads return the cached result even if FullData changes.
        /// </summary>
        private bool HasExternalTrainingLink
        {
            get
            {
                if (_hasExternalTrainingLink == null)
                {
                    if (!_context.TrainingModel.FullData.IsNull(EXTERNALLINK))
                    {
                        _hasExternalTrainingLink = !string.IsNullOrWhiteSpace(_context.TrainingModel.FullData[EXTERNALLINK].ToString());
                    }
                    else
                    {
                        _hasExternalTrainingLink = false;
                    }
                }
                return _hasExternalTrainingLink.Value;
            }
        }

        /// <summary>
        /// Same lazy pattern as HasExternalTrainingLink, applied to the label column and cached in
        /// its own field.
        /// </summary>
        private bool HasExternalTrainingLinkLabel
        {
            get
            {
                if (_hasExternalTrainingLinkLabel == null)
                {
                    if (!_context.TrainingModel.FullData.IsNull(EXTERNALLINKLABEL))
                    {
                        _hasExternalTrainingLinkLabel = !string.IsNullOrWhiteSpace(_context.TrainingModel.FullData[EXTERNALLINKLABEL].ToString());
                    }
                    else
                    {
                        _hasExternalTrainingLinkLabel = false;
                    }
                }
                return _hasExternalTrainingLinkLabel.Value;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no usable link, so callers never see DBNull or
        /// whitespace text.
        /// </summary>
        private string ExternalTrainingLink
        {
            get
            {
                if (!HasExternalTrainingLink)
                {
                    return String.Empty;
                }
                else
                {
                    return _context.TrainingModel.FullData[EXTERNALLINK].ToString();
                }
            }
        }

        /// <summary>
        /// Falls back to the URL when no label is stored, so a link value U without a label renders
        /// an anchor whose href and text are both U.
        /// </summary>
        private string ExternalTrainingLinkLabel
        {
            get
            {
                if (!HasExternalTrainingLinkLabel)
                {
                    return ExternalTrainingLink;
                }
                else
                {
                    return _context.TrainingModel.FullData[EXTERNALLINKLABEL].ToString();
                }
            }
        }

        /// <summary>
        /// Builds an anchor with a single-quoted href and the label as its text; returns an empty
        /// string when there is no link.
        /// </summary>
        private string GetExternalTrainingLink()
        {
            string webinarLinkHtml = String.Empty;
            if (HasExternalTrainingLink)
            {
                string anchorTemplate = "<a href='{0}'>{1}</a>";
                webinarLinkHtml = String.Format(anchorTemplate, ExternalTrainingLink, ExternalTrainingLinkLabel);
            }
            return webinarLinkHtml;
        }

        /// <summary>
        /// Returns null when either coordinate is missing. One trailing slash is stripped from the
        /// base, and a base of just "/" becomes empty, because the appended path brings its own
        /// slash. Commas in the coordinates become dots, so base "/app/", latitude "48,1" and
        /// longitude "11,5" give
        /// "/app/LearnerDesktop/Content/FullPageMap.aspx?mlat=48.1&amp;mlon=11.5&amp;zoom=14".
        /// </summary>
        private string GetLocationMapLink(string baseUrl, string latitude, string longitude, int zoom = 14)
        {
            if (string.IsNullOrEmpty(latitude) || string.IsNullOrEmpty(longitude))
            {
                return null;
            }
            if (baseUrl.EndsWith("/"))
            {
                if (baseUrl.Length > 1)
                {
                    baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
                }
                else
                {
                    baseUrl = string.Empty;
                }
            }

            return baseUrl + "/LearnerDesktop/Content/FullPageMap.aspx" +
                "?mlat=" + latitude.Replace(',', '.') +
                "&mlon=" + longitude.Replace(',', '.') +
                "&zoom=" + zoom.ToString();
        }

        /// <summary>
        /// Returns an empty string when there is no user id, no row, or an exception, and reads
        /// only the first row. When both dates are present it formats them into a localized
        /// caption; otherwise it returns the localized "none" text.
        /// </summary>
        private string SetOvernightPlaceholder(Guid training_id, AppUser appuser, int? userId)  
        {
            string placeholderValue = string.Empty;
            try
            {
                if (userId != null)
                {
                    DataTable overnightdate = BOHotels.GetOvernightDateForTrainingUser(training_id, userId);
                    if (overnightdate.Rows.Count > 0)
                    {
                        // DBNull converts to an empty string, so the Length checks also treat
                        // DBNull dates as missing.
                        if (overnightdate.Rows[0]["overnightStartDate"] != null && overnightdate.Rows[0]["overnightStartDate"].ToString().Length > 0
                            && overnightdate.Rows[0]["overnightEndDate"] != null && overnightdate.Rows[0]["overnightEndDate"].ToString().Length > 0)
                        {
                            placeholderValue = string.Format(appuser.ResourceString("AdminTool.Hotels.Caption.OvernightDate"), appuser.GetDateTimeString(overnightdate.Rows[0], "overnightStartDate"),
                                appuser.GetDateTimeString(overnightdate.Rows[0], "overnightEndDate"));
                        }
                        else
                        {
                            placeholderValue = appuser.ResourceString("AdminTool.Hotels.Caption.OvernightDate.None");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               log.Warn("Caught exception when trying to set place holder {overnightstay}",ex);
            }
            return placeholderValue;
        }
           
        /// <summary>
        /// Checks isVirtual on the context's own FullData row, not on a caller-supplied row, and
        /// only then looks up the per-user link for this training.
        /// </summary>
        private string _GetVirtualSessionLink(int user_id, Mandator mandator, AppUser appUser, bool asHtml = true)
        {
            string result = string.Empty;
            var isVirtual = CommonHelper.GetBool(_context.TrainingModel.FullData["isVirtual"], false);
            if (isVirtual)
            {
                result = GetVirtualSessionLink(_context.TrainingModel.Id, user_id, mandator, appUser, asHtml);
            }
            return result;
        }

        /// <summary>
        /// Retrieves the virtual session link from the database if available and returns a complete HTML link, which
        /// points to the protected URL to join the virtual session. If no session code is available, an empty string is
        /// returned.
        /// </summary>
        /// <param name="itemId">The ID of the virtual session</param>
        /// <param name="user_id">The ID of the user for whom to retrieve the virtual session link.</param>
        /// <param name="mandator">The current BizObjects mandator.</param>
        /// <param name="appUser">The current user.</param>
        /// <param name="asHtml">If true, link is build as HTML link including anchor tag.</param>
        /// <returns>The virtual session link, if available; otherwise, empty string.</returns>
        public static string GetVirtualSessionLink(Guid itemId, int user_id, Mandator mandator, AppUser appUser, bool asHtml = true)
        {
            string result = string.Empty;
            // The session code is stored per user and training item; without one, a warning is
            // logged and an empty string is returned.
            string sessionCode = BOTraining.GetTrainingEventUserSessionCode(user_id, itemId);
            if (!string.IsNullOrEmpty(sessionCode))
            {
                // The join URL comes from the classroom API the factory creates for the mandator
                // and user; the anchor text is a localized resource of that user.
                result = VirtualClassRoomAPIFactory.CreateAPI(mandator, appUser).BuildJoinURL(sessionCode);
                if (!string.IsNullOrEmpty(result) &  asHtml)
                {
                    result = "<a href='" + result + "'>" + appUser.ResourceString("MailTemplate.AdminTool.Label.virtualSessionLink") + "</a>";
                }
                // The info entry is logged whenever a session code exists, including when
                // BuildJoinURL returned an empty URL.
                log.Info(string.Format("Returning link with session code for Veldabex user ID '{0}' for training event '{1}'", user_id, itemId));
            }
            else
            {
                log.Warn(string.Format("No session code for Veldabex user '{0}' in training event '{1}' found. No link generated!", user_id, itemId));
            }
            return result;
        }
    }
}
