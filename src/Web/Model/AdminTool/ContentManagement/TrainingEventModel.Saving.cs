/*
 * Saves a training event edited in the admin tool and checks it before saving. SaveDataToDatabase
 * works out learner availability, maps the model to an item DTO, then either creates the training
 * or changes the existing one. In update mode it also compares trainers, hotels, rooms and media
 * with their stored or original state and removes the ones that were dropped. After that it
 * applies changed trainers, adds newly selected hotels, rooms and media, and saves annotations,
 * assignments, per-mandator seats, contact persons, agenda days and OU permissions, logging many
 * changes through the current user. Order matters, because in add mode Id only exists after the
 * create call and every later step uses Id.Value. Validate gathers the base results plus checks on
 * virtual start dates, seats, deadlines, media bookings and agendas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using WELRODOR.Utils;
using Veldabex.BizObjects;
using Veldabex.BizObjects.Authorization;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.Web.Model.AdminTool.ContentManagement
{
    /// <summary>
    /// Model class for a training event. This is the model used for the training edit page.
    /// </summary>
    public partial class TrainingEventModel : ItemModel
    {

        #region Save Functions

        /// <summary>
        /// Runs the whole save in one pass with no rollback of its own, so an exception part way
        /// through leaves the earlier writes in place. Removals compare the current lists with the
        /// _originalHotels, _originalRooms, _originalMedia and _originalSeats collections.
        /// </summary>
        protected override void SaveDataToDatabase(AppUser currentUser)
        {
            // Set when trainer rows must be rewritten. In add mode this happens when any trainer
            // is selected. In update mode it happens when the stored trainers differ in count or
            // in position.
            bool updateContactPersons = false;

            // A missing Id means the event is not stored yet. CreateTraining's return value
            // becomes the Id, so code after the if/else can always use Id.Value.
            bool addMode = !this.Id.HasValue;

            // An event is available to learners only when it is published, not cancelled and not
            // hidden. For example, a published event that is not cancelled but is hidden gets
            // false.
            if (!(this.IsCancelled || this.IsHiddenFromLearners || !this.IsPublished))
                this.IsAvailableForLearners = true;
            else
                this.IsAvailableForLearners = false;

            // The address text is cleaned in a local copy, so the model's MailAddresses property
            // keeps the text exactly as entered.
            string mailAdresses = this.MailAddresses;

            if (!String.IsNullOrEmpty(mailAdresses))
            {
                // remove newlines, soon there are emailadresses from e.g. outlook
                mailAdresses = mailAdresses.Replace("\n", "");
                // Carriage returns and tabs are also stripped, so a pasted "a@x;\r\n\tb@y" becomes
                // "a@x;b@y".
                mailAdresses = mailAdresses.Replace("\r", "");
                mailAdresses = mailAdresses.Replace("\t", "");
            }

            // Mapping returns a result object. On Failure the method throws before anything is
            // written to the database.
            var itemDtoResult = ItemMapper.MapViewToDto(this, currentUser.MandantId);

            // Check if mapping was successful
            if (itemDtoResult.Failure)
            {
                throw new Exception("Cannot map ItemModel to DTO in TrainingEventModel!");
            }

            var itemDto = itemDtoResult.Value;

            if (itemDto.LanguageId == null)
            {
                // Set german as default to prevent NOT NULL constraint on database
                itemDto.LanguageId = 1031;
            }

            // These values override whatever the mapper produced: rights and owner come from
            // Authorization, the event is always kept out of the education catalog, and the
            // education card flag is stored as byte 1 or 0.
            itemDto.RightGlobal = (int)Authorization.Global;
            itemDto.OwnerId = Authorization.NewOwnerId;
            itemDto.IsAvailableForEduCatalog = false;
            itemDto.IsVisibleInEducationCard = (byte)(this.ShowAppointmentInEducationCard ? 1 : 0);

            // Arguments are positional and must follow CreateTraining's parameter order. The
            // published flag is sent as 1 for micro trainings even when IsPublished is false, and
            // IsMicroTraining fills two parameters.
            if (addMode)
            {
                // Create
                this.Id = BOTraining.CreateTraining(
                    currentUser.Mandator.Id.ToString(),
                    itemDto,
                    this.Location,
                    this.CourseUnits,
                    string.Empty,
                    string.Empty,
                    this.StartDate,
                    this.EndDate,
                    currentUser.ParseDateTimeString(this.LatestBookingDate),
                    currentUser.ParseDateTimeString(this.LatestCancellation),
                    currentUser.ParseDateTimeString(this.VisibleUntil),
                    mailAdresses,
                    this.ExpectationMandatory,
                    this.ShowInAppointmentsCalendar,
                    this.TrainingTitleID,
                    currentUser.UserId,
                    this.MaxWaitList,
                    this.AutoReleaseWeeks,
                    (this.IsMicroTraining || this.IsPublished) ? 1 : 0,
                    this.IsHiddenFromLearners ? 1 : 0,
                    this.IsArchived ? 1 : 0,
                    this.IsCancelled ? 1 : 0,
                    this.IsMicroTraining,
                    this.IsMicroTraining,
                    this.OrganizerId,
                    currentUser.UserId,
                    this.InheritEducationTime,
                    this.IsVirtual,
                    this.BufferBefore,
                    this.BufferAfter,
                    this.RoomSize,
                    this.VirtualSessionCode,
                    this.ActivityId,
                    this.GroupId,
                    this.TrainingLocationID,
                    this.AutoInvitationWeeks,
                    this.EmailReminderHours,
                    this.HintsForParticipants,
                    this.OrganizationalInfo,
                    this.Participants,
                    this.MainFocusId,
                    this.HasOvernightInformation,
                    this.MinParticipants,
                    this.ExternalLink,
                    this.ExternalLinkLabel,
                    this.IsWaitingListAutomaticallyAdvanced,
                    this.IsMsTeams,
                    this.IsHybrid,
                    this.DurationMinutes);

                // Selects the newly created training by its new Id for the user's mandator, before
                // trainers are considered.
                BOTraining.Select(currentUser.Mandator.Id, this.Id.Value);
                // A new event has no stored trainers, so any selected trainer must be applied. A
                // null or empty list leaves the flag false.
                if (this.Trainers != null && this.Trainers.Count > 0)
                    updateContactPersons = true;
            }
            else
            {
                // Update
                BOTraining.ChangeTraining(
                    itemDto,
                    this.Location,
                    this.CourseUnits,
                    string.Empty,
                    string.Empty,
                    this.StartDate,
                    this.EndDate,
                    currentUser.ParseDateTimeString(this.LatestBookingDate),
                    currentUser.ParseDateTimeString(this.LatestCancellation),
                    currentUser.ParseDateTimeString(this.VisibleUntil),
                    mailAdresses,
                    this.ExpectationMandatory,
                    this.ShowInAppointmentsCalendar,
                    this.TrainingTitleID,
                    this.MaxWaitList,
                    this.AutoReleaseWeeks,
                    (this.IsMicroTraining || this.IsPublished) ? 1 : 0,
                    this.IsHiddenFromLearners ? 1 : 0,
                    this.IsArchived ? 1 : 0,
                    this.IsCancelled ? 1 : 0,
                    this.IsMicroTraining || this.IsClosed,
                    currentUser.Mandator.Id,
                    this.OrganizerId,
                    currentUser.UserId,
                    this.InheritEducationTime,
                    this.BufferBefore,
                    this.BufferAfter,
                    this.RoomSize,
                    this.VirtualSessionCode,
                    this.ActivityId,
                    this.GroupId,
                    this.TrainingLocationID,
                    null,
                    this.AutoInvitationWeeks,
                    this.EmailReminderHours,
                    this.HintsForParticipants,
                    this.OrganizationalInfo,
                    this.Participants,
                    this.MainFocusId,
                    this.HasOvernightInformation,
                    this.MinParticipants,
                    this.ExternalLink,
                    this.ExternalLinkLabel,
                    this.IsWaitingListAutomaticallyAdvanced,
                    this.DurationMinutes);

                #region Trainer
                // From here on, only the update branch runs. Trainers, hotels, rooms and media
                // that were dropped are detected and removed before the shared add steps below.
                Guid objectId = this.Id.Value;

                // Stored trainer rows are compared with Trainers by count first, then pair by pair
                // by position. The same trainers in a new order also count as a change: stored
                // [A,B] against new [B,A] triggers a rewrite.
                var result = BOTrainers.SelectForTraining(objectId, null, null);

                // Check if trainers have been changed
                if (result.Rows.Count != this.Trainers.Count)
                {
                    // A different count is enough on its own. All trainer links are then removed
                    // and applied again after the branch.
                    updateContactPersons = true;
                }
                else
                {
                    for (int i = 0; i < this.Trainers.Count; i++)
                    {
                        // Both sides are compared as strings, so the row's id column and the Guid
                        // list entries match on their text form.
                        if (result.Rows[i]["id"].ToString() != this.Trainers[i].ToString())
                        {
                            updateContactPersons = true;
                            break;
                        }
                    }
                }

                // Delete old trainers, if the new trainers does not fit to the old one
                if (updateContactPersons)
                    BOTrainers.RemoveTrainersFromTrainingEvent(this.Id.Value);
                #endregion

                #region Delete existing assignments if neccesary
                // A hotel in _originalHotels but no longer in Hotels is removed in three steps:
                // first the users assigned to that hotel for this training, then the hotel link,
                // then a log entry.
                IEnumerable<Guid> hotelsToDelete = _originalHotels.Except(this.Hotels);

                // ToList fixes the set difference before the loop runs.
                foreach (var hotelToDelete in hotelsToDelete.ToList())
                {
                    BOTraining.RemoveAssignedUsersToTrainingHotel(this.Id.Value, hotelToDelete);
                    BOHotels.RemoveHotelsFromTrainingEvent(this.Id.Value, hotelToDelete);

                    // The hotel row is read only to put its title in the log message.
                    DataRow hotel = BOHotels.GetHotel(hotelToDelete);
                    currentUser.LogAction(EnumAction.ActRemoveHotelFromTraining, string.Format("Hotel '{0}' removed from training event '{1}'.", hotel["title"], this.Title), 0, hotelToDelete, this.Id);
                }

                // Rooms follow the same pattern: original rooms missing from Rooms are unbooked
                // and logged.
                IEnumerable<Guid> roomsToDelete = _originalRooms.Except(this.Rooms);

                foreach (var roomToDelete in roomsToDelete.ToList())
                {
                    BOTrainingLocations.RemoveLocationRoomsFromTrainingEvent(this.Id.Value, roomToDelete);

                    DataRow room = BOTrainingLocations.GetTrainingLocationRoom(roomToDelete);
                    currentUser.LogAction(EnumAction.ActRemoveRoomFromTraining, string.Format("Room '{0}' removed from training event '{1}'.", room["title"], this.Title), 0, roomToDelete, this.Id);
                }

                // Each key still present in Media is removed from this dictionary, so what is left
                // are the media that were deselected.
                var mediaDictClone = this._originalMedia;

                foreach (var media in this.Media)
                {
                    mediaDictClone.Remove(media.Key);
                }

                // Every deselected medium is removed from the item and logged with its title. A
                // medium kept with a new quantity stays here and is handled by the media booking
                // step later.
                foreach (var media in mediaDictClone)
                {
                    BOTrainingLocations.RemoveMediaFromItem(this.Id.Value, media.Key);

                    DataRow mediaDR = BOTrainingLocations.GetTrainingLocationMedia(media.Key);
                    currentUser.LogAction(EnumAction.ActRemoveMediaFromTraining, string.Format("Media '{0}' removed from training event '{1}'.", mediaDR["title"], this.Title), 0, media.Key, this.Id);
                }
                #endregion
            }

            // Cascade change of trainers
            if (updateContactPersons)
            {
                // Trainers are applied in list order with a 1-based position (i + 1). A trainer's
                // virtual session code is passed only when TrainersVirtualSessionCodes has an
                // entry for that trainer; otherwise null is passed.
                for (int i = 0; i < this.Trainers.Count; i++)
                {
                    Guid trainerId = this.Trainers[i];
                    BOTrainers.ApplyTrainerToTrainingEvent(trainerId, this.Id.Value, i + 1, this.Trainers.Intersect(this.TrainersVirtualSessionCodes.Keys).Contains(this.Trainers[i]) ? this.TrainersVirtualSessionCodes[this.Trainers[i]] : null);
                }

                // The module cache for this training is invalidated whenever its trainers were
                // rewritten.
                BOModules.Instance.InvalidateModuleCache(null, this.Id.Value);
            }

            #region Handle change of selected hotels

            // Only hotels that are not yet linked are applied, using their list position i + 1 as
            // order. Hotels already stored keep their old order. A log entry is written only when
            // ApplyHotelToTrainingEvent returns true.
            if (this.Hotels != null)
            {
                var hotels = BOHotels.GetHotelsForTrainingEvent(this.Id.Value, null);

                for (int i = 0; i < this.Hotels.Count; i++)
                {
                    // A count of zero or less means no stored row has this hotel_id.
                    if (hotels.AsEnumerable().Where(h => h["hotel_id"].ToString() == this.Hotels[i].ToString()).Count() <= 0)
                    {
                        if (BOHotels.ApplyHotelToTrainingEvent(this.Hotels[i], this.Id.Value, i + 1))
                        {
                            DataRow trainingHotel = BOHotels.GetHotel(this.Hotels[i]);

                            currentUser.LogAction(EnumAction.ActAssignHotelToTraining, string.Format("Hotel '{0}' assigned to training event '{1}'.", trainingHotel["title"], this.Title), 0, this.Hotels[i], this.Id);
                        }
                    }
                }
            }
            #endregion

            // Save annotations
            this.SaveAnnotations(currentUser);

            // Save assignments
            if (base.HasChanged)
            {
                // Annotations just above are saved on every call. Assignments are saved only when
                // the base model reports a change.
                this.SaveAssignments(currentUser);
            }

            #region Handle change of training location

            // When the location changed and a new one is set, the assignment is logged with the
            // location title. When the location was cleared, RemoveLocationRoomsFromTrainingEvent
            // is called with no specific room and the removal is logged.
            if (LocationChanged)
            {
                if (this.TrainingLocationID != null)
                {
                    DataRow trainingLocation = BOTrainingLocations.GetTrainingLocation(this.TrainingLocationID.Value);
                    currentUser.LogAction(EnumAction.ActAssignLocationToTraining, string.Format("Location '{0}' assigned to training event '{1}'.", trainingLocation["title"], this.Title), 0, this.TrainingLocationID, this.Id);
                }
                else
                {
                    BOTrainingLocations.RemoveLocationRoomsFromTrainingEvent(this.Id.Value, null);
                    currentUser.LogAction(EnumAction.ActRemoveLocationFromTraining, string.Format("Location removed for training event '{0}'.", this.Title), 0, this.Id);
                }
                // The flag is reset so that a later save without a new location change does not
                // log it again.
                LocationChanged = false;
            }

            #endregion

            #region Handle change of selected seminar rooms

            if (this.Rooms != null)
            {
                // Rooms without a stored booking row are booked. A log entry is written only when
                // BookLocationRoomForTraining returns a non-null result.
                var rooms = BOTrainingLocations.GetRoomsForTraining(this.Id.Value);

                for (int i = 0; i < this.Rooms.Count; i++)
                {
                    if (rooms.AsEnumerable().Where(r => r["room_id"].ToString() == this.Rooms[i].ToString()).Count() <= 0)
                    {
                        var result = BOTrainingLocations.BookLocationRoomForTraining(this.Rooms[i], this.Id.Value);

                        if (result != null)
                        {
                            DataRow trainingRoom = BOTrainingLocations.GetTrainingLocationRoom(this.Rooms[i]);

                            currentUser.LogAction(EnumAction.ActAssignRoomToTraining, string.Format("Room '{0}' assigned to training event '{1}'.", trainingRoom["title"], this.Title), 0, this.Rooms[i], this.Id);
                        }
                    }
                }
            }
            #endregion

            #region Handle change of selected media
            if(this.Media != null)
            {
                var items = BOTrainingLocations.GetMediaForItem(this.Id.Value);
                foreach(var media in this.Media)
                {
                    // A medium is booked when no stored row matches both its media_id and its
                    // quantity. For example, a projector stored with quantity 2 and now set to 3
                    // is booked again with 3. int.Parse throws if the quantity column does not
                    // hold integer text.
                    if(items.AsEnumerable().Where(m => m["media_id"].ToString() == media.Key.ToString() && int.Parse(m["quantity"].ToString()) == media.Value).Count() <= 0)
                    {
                        // Book media for this event
                        BOTrainingLocations.BookMediaForItem(media.Key, this.Id.Value, media.Value);
                        // Log action
                        DataRow mm = BOTrainingLocations.GetTrainingLocationMedia(media.Key);
                        currentUser.LogAction(EnumAction.ActAssignMediaToTraining, string.Format("Media '{0}' assigned to training event '{1}'.", mm["title"], this.Title), 0, media.Key, this.Id);
                    }
                }
            }
            #endregion

            #region Handle change of training mandator assigned seats
            // Seats are rewritten in full. Every original mandator's count is first set to -1,
            // then the current counts are written ordered by seat count, highest first.
            if (this.Seats != null)
            {
                if (this.Id.HasValue)
                {
                    // Remove all seats in relation to this training, as we dont want to have default values in our database
                    foreach (KeyValuePair<Guid, int> originalMandatorSeats in _originalSeats)
                    {
                        BOTraining.SetTrainingMandatorAssignedSeats(this.Id.Value, originalMandatorSeats.Key, -1);
                    }

                    // Save seats count for each mandator
                    if (this._seats.Count > 0)
                    {
                        bool seatsIncrease = false;
                        foreach (var mandatorSeats in _seats.OrderByDescending(entry => entry.Value))
                        {
                            BOTraining.SetTrainingMandatorAssignedSeats(this.Id.Value, mandatorSeats.Key, mandatorSeats.Value);

                            // Seats count as increased when a mandator is new or its count grew.
                            // For example, 5 to 8 sets the flag, while 8 to 5 does not.
                            if (this.IsWaitingListAutomaticallyAdvanced && (!_originalSeats.ContainsKey(mandatorSeats.Key) || _originalSeats[mandatorSeats.Key] < mandatorSeats.Value))
                            {
                                seatsIncrease = true;
                            }
                        }

                        // The waiting list is advanced only when automatic advancement is on,
                        // seats grew, and the event is neither closed nor cancelled. The text
                        // passed describes the reason.
                        if (this.IsWaitingListAutomaticallyAdvanced && seatsIncrease && !this.IsClosed && !this.IsCancelled)
                        {
                            Veldabex.BizObjects.WaitingListAdvancement.WaitingListAdvancementBooking.ExecuteForNewSeats(this.Id.Value, "increasing the amount of seats", currentUser.MandantId, null);
                        }
                    }
                }
            }
            #endregion

            // Update contact persons
            if (this.Id.HasValue)
            {
                // Contact persons are written from the keys of _contactPersons. The original
                // snapshot is then replaced with a new dictionary built from the saved entries, so
                // later comparisons start from the saved state.
                BOTraining.UpdateContactPersonsToTrainingEvent(this.Id.Value, this._contactPersons.Keys.ToList());
                this._originalContactPersons = new Dictionary<int, string>(_contactPersons);
            }

            #region Save agendas
            if (this.Id.HasValue)
            {
                if (this.StartDate.HasValue)
                {
                    if (this.EndDate.HasValue)
                    {
                        // Update already existing and add missing days.
                        if (_agenda != null)
                        {
                            foreach (var entry in _agenda)
                            {
                                // Agenda keys are day offsets from StartDate. With a start on the
                                // 10th, key 2 is the 12th. Days inside StartDate..EndDate are
                                // saved and the others are deleted, so shortening a five-day event
                                // to three days deletes offsets 3 and 4.
                                var date = this.StartDate.Value;
                                var entryDate = date.AddDays(entry.Key);

                                if (entryDate >= StartDate.Value &&
                                    entryDate.Date <= this.EndDate.Value)
                                {
                                    entry.Value.Save(currentUser);
                                }
                                else
                                {
                                    entry.Value.Delete(currentUser);
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Save OU perms
            // OU permissions are saved only when they differ from those of _originalModel. If
            // _originalModel is not an ItemModel, the comparison is made against null.
            if (!ValueEquality.AreDictionariesEqual(Authorization.OrganisationUnitsPermissions, (this._originalModel as ItemModel)?.Authorization.OrganisationUnitsPermissions))
            {
                BOItems.SaveItemOUPermissions(this.Id.Value, this.Authorization.OrganisationUnitsPermissions, currentUser.MandantId);
            }
            #endregion
        }

        #endregion Save Functions

        #region Validate Function

        /// <summary>
        /// Collects every error instead of stopping at the first one, starting with the base
        /// model's results.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext, AppUser currentUser)
        {
            var validationResults = new List<ValidationResult>();
            validationResults.AddRange(base.Validate(validationContext, currentUser));

            // Applies only to new virtual events. A null StartDate makes the comparison false, so
            // no error is added.
            if (this.IsVirtual && this.Id == null && this.StartDate < DateTime.Now)
            {
                validationResults.Add(new ValidationResult(currentUser.ResourceString("AdminTool.VirtualClassroom.Error.BookingInThePast")));
            }

            // The rule that the seat total must be above zero applies only to the Push and None
            // workflows, and it is skipped for micro trainings.
            if (this.CurrentWorkflow == Veldabex.BizObjects.BOTraining.WorkflowType.Push || this.CurrentWorkflow == Veldabex.BizObjects.BOTraining.WorkflowType.None)
            {
                // Check participants mandatory
                if (!this.IsMicroTraining && this.Seats.Select(seat => seat.Value).Sum() == 0)
                {
                    validationResults.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.MaxParticipantsMandatory"), new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.Edit.Label.MaxParticipants") }));
                }
            }

            if (!this.IsMicroTraining && !IsClosed)
            {
                // Seat counts are checked only for events that are neither micro trainings nor
                // closed.
                validationResults.AddRange(this.ValidateSeatCounts(validationContext, currentUser, false));
            }

            // Validate Latest booking date
            DateTime? tempLatestBookingDate = CommonHelper.GetDate(this.LatestBookingDate);
            // With nullable dates, the comparison is false when either side is null. So a latest
            // booking date for which GetDate yields null, or a missing start date, adds no error.
            if (tempLatestBookingDate > this.StartDate)
            {
                validationResults.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.CompareLatestBookingEndDate"), new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Label.LatestBookingDate") }));
            }

            DateTime? tempLatestCancellation = CommonHelper.GetDate(this.LatestCancellation);
            // Same rule as above for the cancellation deadline: it must not be after the start,
            // and a null on either side passes.
            if (tempLatestCancellation > this.StartDate)
            {
                validationResults.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.CustomLatestCancellation"), new string[] { currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Label.LatestCancellation") }));
            }

            validationResults.AddRange(this.ValidateMediaBooking(validationContext, currentUser));

            //Validate Agenda days
            if (ProtocolType != null && TrainingEventAgendas != null && TrainingEventAgendas.Count > 0 && !IsClosed)
            {
                // The completeness check runs only when the protocol type requires an agenda and
                // both dates are set. Each agenda day is validated either way, as long as the
                // outer conditions hold: a protocol type exists, at least one day exists, and the
                // event is not closed.
                if (ProtocolType.AgendaRequired)
                {
                    if (EndDate != null && StartDate != null)
                    {
                        if (!BOTrainingAgenda.IsCompleteAgenda(StartDate.Value, EndDate.Value, TrainingEventAgendas.Values.ToList()))
                        {
                            validationResults.Add(new ValidationResult(currentUser.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingEventEdit.Validation.AgendaRequired")));
                        }
                    }
                }
                foreach (var agendaDay in TrainingEventAgendas.Values)
                {
                    validationResults.AddRange(agendaDay.Validate(ProtocolType, validationContext, currentUser.Mandator));
                }
            }

            // An empty list means the model is valid.
            return validationResults;
        }

        #endregion Validate Function
    }
}
