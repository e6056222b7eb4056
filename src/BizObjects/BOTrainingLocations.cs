/*
 * Provides static data access and mail helpers for training locations, their rooms and their media
 * items. Most database methods follow the same pattern: collect SqlParameter objects, leave
 * optional filters off when they are unset, call one stored procedure through DbAccess, and close
 * the connection in a finally block or a using statement. Readers return the first DataTable or a
 * single DataRow, or null when nothing usable comes back. Writers turn the procedure's integer
 * result into an exception, a bool or an enum. CopyLocation chains reads and saves across
 * locations, addresses, rooms and annotations, and the mail methods turn location and room rows
 * into booking context for CoordinatedMailSender.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using WELRODOR.Utils;
using Veldabex.BizObjects.Exceptions;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.DataAccess;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Stellt die Business-Objekte für Locations zur Verfügung (Filialen / Räume / Medien)
    /// </summary>
    [ComVisible(true)]
    public class BOTrainingLocations
    {
        /// <summary>
        /// Class-wide logger. SendMailNotification logs the exceptions it swallows as errors, and
        /// the training-model calendar builder logs failed placeholder lookups as warnings.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BOTrainingLocations));

        #region Properties

        /// <summary>
        /// Gets a comparer that defines value equality of <see cref="TrainingLocationModel"/> objects.
        /// </summary>
        public static IEqualityComparer<TrainingLocationModel> LocationViewComparer
        {
            get
            {
                // Returns the single comparer instance held in a static readonly field at the end
                // of the class. Static field initializers run during type initialization, before
                // this getter can be reached, so the value is never null here.
                return LocationViewModelComparerInstance;
            }
        }

        /// <summary>
        /// Gets a comparer that defines value equality of <see cref="TrainingLocationRoomModel"/> objects.
        /// </summary>
        public static IEqualityComparer<TrainingLocationRoomModel> RoomViewComparer
        {
            get
            {
                // Returns the shared room comparer instance, created once when the type is
                // initialized.
                return RoomViewModelComparerInstance;
            }
        }

        /// <summary>
        /// Gets a comparer that defines value equality of <see cref="TrainingLocationMediaModel"/> objects.
        /// </summary>
        public static IEqualityComparer<TrainingLocationMediaModel> MediaViewComparer
        {
            get
            {
                // Returns the shared media comparer instance, created once when the type is
                // initialized.
                return MediaViewModelComparerInstance;
            }
        }

        #endregion Properties

        #region TrainingLocations

        /// <summary>
        /// Speichert die Location
        /// </summary>
        /// <param name="currentUser_id">Id des derzeitigen Benutzers</param>
        /// <param name="mandator_id">Mandantenid</param>
        /// <param name="location_id">Filialeid</param>
        /// <param name="title">Filialenbezeichnung</param>
        public static void SaveTrainingLocation(int currentUser_id, Guid mandator_id, Guid location_id, string title)
        {
            // Delegates to the full overload with every optional field null, status InActive,
            // timeToCancel 0, both address ids Guid.Empty and no transaction. The empty ids mean
            // no address parameters are sent. The Guid returned by the full overload is discarded.
            SaveTrainingLocation(currentUser_id, mandator_id, location_id, title, null, null, null, null, null, null, null, TrainingLocationStatus.InActive, null, null, null, 0, Guid.Empty, Guid.Empty, null);
        }

        /// <summary>
        /// Speichert die Location
        /// </summary>
        /// <param name="currentUser_id">Id des derzeitigen Benutzers</param>
        /// <param name="mandator_id">Mandantenid</param>
        /// <param name="location_id">Filialeid</param>
        /// <param name="title">Filialenbezeichnung</param>
        /// <param name="titleForLearners">Bezeichnung für die Teilnehmer</param>
        /// <param name="lockbox">Lockbox bzw. Lockbox-Nr.</param>
        /// <param name="phoneNumber">Telefonnummer</param>
        /// <param name="faxNumber">Faxnummer</param>
        /// <param name="email">E-Mail-Adresse</param>
        /// <param name="homepage">Homepage</param>
        /// <param name="contactPerson">Ansprechpartner</param>
        /// <param name="status">Status</param>
        /// <param name="info">Informationen</param>
        /// <param name="comment">Anmerkungen</param>
        /// <param name="sortOrder">Sortierung</param>
        /// <param name="timeToCancel">Stornierungsfrist</param>
        /// <param name="addressId">Id der Adresse</param>
        /// <param name="parkingAddressId">Id der Adresse zur Parkplatzsituation vor Ort</param>
        /// <param name="transaction">Die gerade aktive Datenbanktransaktion. Falls eine Datenbanktransaktion aktiv ist, wird die Transaction-Instanz übergeben, ansonsten muss hier null übergeben werden.</param>
        public static Guid SaveTrainingLocation(int? currentUser_id, Guid mandator_id, Guid location_id, string title, string titleForLearners,
                                        string lockbox, string phoneNumber, string faxNumber, string email,
                                        string homepage, string contactPerson,
                                        TrainingLocationStatus status,
                                        string info, string comment,
                                        int? sortOrder, int timeToCancel, Guid addressId,
                                        Guid parkingAddressId, SqlTransaction transaction)
        {
            // Without a transaction, a fresh DbAccess is used. With a transaction, the access
            // object is rebuilt on the transaction's own connection so that the procedure runs
            // inside that transaction. CloseConnection in the finally block runs in both cases.
            DbAccess dbAccess = new DbAccess();
            if (transaction != null)
            {
                dbAccess = new DbAccess(transaction.Connection, transaction);
            }
            List<SqlParameter> spParams = new List<SqlParameter>();

            // Titles are cut to their first 254 characters before being sent. For example, a
            // 300-character title loses its last 46 characters. A null title passes through
            // unchanged because the length check is guarded.
            if (title != null && title.Length > 254)
                title = title.Substring(0, 254);
            spParams.Add(new SqlParameter("@title", title));

            if (titleForLearners != null && titleForLearners.Length > 254)
                titleForLearners = titleForLearners.Substring(0, 254);
            spParams.Add(new SqlParameter("@titleForLearners", titleForLearners));


            // The user id is added only when the caller supplied one. When it is left off, the
            // procedure sees whatever default it declares for that parameter.
            if (currentUser_id != null)
                spParams.Add(new SqlParameter("@current_user_id", currentUser_id.Value));

            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@location_id", location_id));

            // The contact and text fields are always added, even when null, unlike the optional
            // sort order and address ids further down.
            spParams.Add(new SqlParameter("@lockbox", lockbox));
            spParams.Add(new SqlParameter("@phoneNumber", phoneNumber));
            spParams.Add(new SqlParameter("@faxNumber", faxNumber));
            spParams.Add(new SqlParameter("@email", email));
            spParams.Add(new SqlParameter("@homepage", homepage));
            spParams.Add(new SqlParameter("@contactPerson", contactPerson));

            spParams.Add(new SqlParameter("@info", info));
            spParams.Add(new SqlParameter("@comment", comment));
            spParams.Add(new SqlParameter("@timeToCancel", timeToCancel));

            // The status is sent as its integer value; for example, Published becomes 2.
            spParams.Add(new SqlParameter("@status", (int)status));

            // A null sortOrder leaves the parameter off the call, which is the case for the copy
            // saved by CopyLocation.
            if (sortOrder != null)
                spParams.Add(new SqlParameter("@sortOrder", sortOrder.Value));

            // Guid.Empty stands for no address here. The address and parking address parameters
            // are sent only for real ids, which is how the short overload and CopyLocation save a
            // location without addresses.
            if (!addressId.Equals(Guid.Empty))
                spParams.Add(new SqlParameter("@addressId", addressId));
            if (!parkingAddressId.Equals(Guid.Empty))
                spParams.Add(new SqlParameter("@parkingAddressId", parkingAddressId));

            try
            {
                // Any non-zero result from Execute is treated as failure and raised as a plain
                // Exception. On a zero result, the id passed in is handed back; this method does
                // not generate ids, so callers create the Guid themselves, as CopyLocation does
                // with Guid.NewGuid.
                int result = dbAccess.Execute("sp_SaveTrainingLocation", spParams);
                if (result != 0)
                    throw new Exception("Problems during saving a Training Location");
                return location_id;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Holt alle Daten für eine Location ab
        /// </summary>
        /// <param name="location_id">Id der Location</param>
        /// <returns>Daten der Location</returns>
        public static DataRow GetTrainingLocation(Guid location_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@location_id", location_id));

            try
            {

                // Returns the row only when the first table holds exactly one row. Zero rows,
                // several rows or no tables all end in null after the connection has been closed.
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocation", spParams);
                if (results != null && results.Tables.Count > 0)
                    if (results.Tables[0].Rows.Count == 1)
                        return results.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert die Daten aller Locations
        /// </summary>
        /// <param name="mandatorId">Id des Mandanten</param>
        /// <param name="statusFilter">Filter nach Status</param>
        /// <param name="multiMandator">Flag, ob für mehrere Mandanten</param>
        public static DataTable GetTrainingLocations(Guid? mandatorId, TrainingLocationStatus? statusFilter, bool multiMandator)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            // A null mandator id leaves the parameter off the call.
            if (mandatorId != null)
                spParams.Add(new SqlParameter("@mandator_id", mandatorId));

            if (statusFilter.HasValue)
                spParams.Add(new SqlParameter("@statusFilter", (int)statusFilter.Value));

            // multiMandator is sent as 1 or 0 and is always present, unlike the mandator and
            // status filters above.
            spParams.Add(new SqlParameter("@multiMandator", multiMandator ? 1 : 0));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocations", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert die Daten der <b>Filialen,</b> <b>Räume,</b> <b>Medien</b> und der <b>leeren Räume mit Medien</b> bzw."Filialen und Räume" als Baum.
        /// </summary>
        /// <param name="mandatorId">Id des Mandanten</param>
        /// <param name="titleFilter">Filter nach Titel</param>
        /// <param name="locationFilter">Filter nach Filiale.</param>
        /// <param name="roomCategoryFilter">Filter nach Raum Kategorie</param>
        /// <param name="statusFilter">Filter nach Status</param>
        /// <returns>DataTable</returns>
        public static DataTable GetTrainingLocationTree_Old(Guid? mandatorId, string titleFilter, string locationFilter,
                                                       Guid? roomCategoryFilter, TrainingLocationStatus? statusFilter)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            if (mandatorId != null)
                spParams.Add(new SqlParameter("@mandator_id", mandatorId));

            // Empty or null text filters are left off, so an empty string means no filter rather
            // than a search for the empty string.
            if (!string.IsNullOrEmpty(titleFilter))
                spParams.Add(new SqlParameter("@titleFilter", titleFilter));

            if (!string.IsNullOrEmpty(locationFilter))
                spParams.Add(new SqlParameter("@locationFilter", locationFilter));

            // An empty category Guid is sent as a null value and a real Guid as itself, so
            // Guid.Empty works as no category. GetTrainingLocationTree below sends the Guid
            // unchanged instead.
            if (roomCategoryFilter != null)
                spParams.Add(new SqlParameter("@roomCategoryFilter", !roomCategoryFilter.Equals(Guid.Empty) ? roomCategoryFilter : null));

            if (statusFilter != null)
                spParams.Add(new SqlParameter("@statusFilter", (int)statusFilter));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationTree_Old", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert die Daten der <b>Filialen,</b> und <b>Räume,</b> bzw."Filialen und Räume" als Baum.
        /// </summary>
        /// <param name="mandatorId">Id des Mandanten</param>
        /// <param name="titleFilter">Filter nach Titel</param>
        /// <param name="locationFilter">Filter nach Filiale.</param>
        /// <param name="roomCategoryFilter">Filter nach Raum Kategorie</param>
        /// <param name="statusFilter">Filter nach Status</param>
        /// <returns>DataTable</returns>
        public static DataTable GetTrainingLocationTree(Guid? mandatorId, string titleFilter, string locationFilter,
                                                        Guid? roomCategoryFilter, TrainingLocationStatus? statusFilter)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            if (mandatorId != null)
                spParams.Add(new SqlParameter("@mandator_id", mandatorId));

            if (!string.IsNullOrEmpty(titleFilter))
                spParams.Add(new SqlParameter("@titleFilter", titleFilter));

            if (!string.IsNullOrEmpty(locationFilter))
                spParams.Add(new SqlParameter("@locationFilter", locationFilter));

            // Unlike the older tree query, Guid.Empty is passed through as it is, so only a null
            // category leaves the parameter off.
            if (roomCategoryFilter != null)
                spParams.Add(new SqlParameter("@roomCategoryFilter", roomCategoryFilter));

            if (statusFilter != null)
                spParams.Add(new SqlParameter("@statusFilter", (int)statusFilter));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationTree", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Holt die verschiedenen Trainingsorte von einer Schulung ab. Sind keine Räume angegeben
        /// wird nach den Locations gruppiert, ansonsten nach den jeweiligen Räumen.
        /// </summary>
        /// <param name="trainingId">Trainingsid</param>
        /// <returns>DataTable mit den Ergebnissen</returns>
        public static DataTable GetTrainingLocationsForTrainingEvent(Guid trainingId)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@trainingId", trainingId));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationsForTrainingEvent", spParams);
                // Also guards against a null Tables collection. The method returns null in every
                // case where no first table exists, and the connection is closed in all of them.
                if (results == null || results.Tables == null || results.Tables.Count == 0)
                    return null;

                return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Löscht eine Location
        /// </summary>
        /// <param name="currentUser">Der aktuelle Benutzer</param>
        /// <param name="location_id">Id der Location</param>
        /// <param name="deleteConflict">Art der Löschung</param>
        public static DeleteConflict DeleteTrainingLocation(AppUser currentUser, Guid location_id, DeleteConflict deleteConflict)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            // The user id comes from the AppUser object, so currentUser must not be null.
            spParams.Add(new SqlParameter("@current_user_id", currentUser.UserId));
            spParams.Add(new SqlParameter("@location_id", location_id));
            spParams.Add(new SqlParameter("@deleteConflict", (int)deleteConflict));

            int ret = 0;
            try
            {
                ret = dbAccess.Execute("sp_DeleteTrainingLocation", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            // The procedure's integer is returned as a DeleteConflict; for example, 2 reads as
            // Booking and 3 as MediaAndBooking. The deleteConflict argument goes in the same way,
            // so CheckConflict is sent as -1.
            return (DeleteConflict)ret;
        }

        /// <summary>
        /// Löscht einen TrainingLocation, TrainingLocationRooms und TrainingMedia endgültig
        /// </summary>
        /// <param name="location_id">Id der Location</param>
        /// <param name="deleteConflict">Art der Löschung</param>
        public static DeleteConflict DeleteTrainingLocationPhysical(Guid location_id, DeleteConflict deleteConflict)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            // Unlike DeleteTrainingLocation, no user id is sent. Only the location id and the
            // conflict mode go to the physical delete procedure.
            spParams.Add(new SqlParameter("@location_id", location_id));
            spParams.Add(new SqlParameter("@deleteConflict", (int)deleteConflict));

            int ret = 0;
            try
            {
                ret = dbAccess.Execute("sp_DeleteTrainingLocationPhysical", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            // The result is cast to DeleteConflict the same way as in DeleteTrainingLocation.
            return (DeleteConflict)ret;
        }

        /// <summary>
        /// Kopiert eine ganze Location
        /// </summary>
        /// <param name="user_id">Id des aktuellen Benutzers</param>
        /// <param name="location_id">Id der Location</param>
        /// <param name="titleCopyNamePart">Der anzuhängende Teil des kopierten Namens</param>
        /// <param name="mandator">Mandanteninfo</param>
        /// <param name="appuser">User</param>
        public static void CopyLocation(int user_id, Guid location_id, string titleCopyNamePart, Mandator mandator, AppUser appuser)
        {
            // The source location row supplies every value copied below, read column by column by
            // name.
            DataRow row = GetTrainingLocation(location_id);

            //Addresse laden
            BOOrganisationUnits.Address originalAddress = null;
            // Each address is loaded into its own Address object and copied through Address.Copy
            // into a new instance, whose Id is passed to the save. When the column yields
            // Guid.Empty, the address stays null and the copy is saved without one.
            var addressId = CommonHelper.GetGuid(row["address_id"]);
            if (!addressId.Equals(Guid.Empty))
            {
                var orignalAdd = new BOOrganisationUnits.Address(CommonHelper.GetGuid(row["address_id"]));
                orignalAdd.LoadDataFromDatabase();
                originalAddress = new BOOrganisationUnits.Address();
                originalAddress.Copy(orignalAdd, appuser);
            }

            BOOrganisationUnits.Address parkingAddress = null;
            // The same variable is reused for the parking address, which is copied the same way as
            // the main address.
            addressId = CommonHelper.GetGuid(row["parkingAddress_id"]);
            if (!addressId.Equals(Guid.Empty))
            {
                var orignalAdd = new BOOrganisationUnits.Address(CommonHelper.GetGuid(row["parkingAddress_id"]));
                orignalAdd.LoadDataFromDatabase();
                parkingAddress = new BOOrganisationUnits.Address();
                parkingAddress.Copy(orignalAdd, appuser);
            }

            // The copy always gets a fresh id. The source id is kept in location_id for the room
            // and annotation copies below.
            Guid newTrainingLocationId = Guid.NewGuid();
            // DataRow indexers return DBNull.Value for database NULLs, and DBNull.ToString() is
            // empty, so a NULL text column becomes an empty string. The title gets
            // titleCopyNamePart appended; for example, Main with the part " (2)" becomes "Main
            // (2)".
            string title = row["title"] != null ? row["title"].ToString() + titleCopyNamePart : "";
            string titleForLearners = row["titleForLearners"] != null ? row["titleForLearners"].ToString() : "";
            string lockbox = row["lockbox"] != null ? row["lockbox"].ToString() : "";
            string phoneNumber = row["phoneNumber"] != null ? row["phoneNumber"].ToString() : "";
            string faxNumber = row["faxNumber"] != null ? row["faxNumber"].ToString() : "";
            string email = row["email"] != null ? row["email"].ToString() : "";
            string homepage = row["homepage"] != null ? row["homepage"].ToString() : "";
            string contactPerson = row["contactPerson"] != null ? row["contactPerson"].ToString() : "";
            string info = row["info"] != null ? row["info"].ToString() : "";
            string comment = row["comment"] != null ? row["comment"].ToString() : "";
            // The cancellation period and status are read through CommonHelper.GetInt and used
            // with .Value in the save, so the copy keeps the source's values for both.
            var timeToCancel = CommonHelper.GetInt(row["timeToCancel"]);
            var status = CommonHelper.GetInt(row["status"]);

            // The copy is saved for the given mandator, with appuser's id as the current user and
            // a null sort order. No transaction is passed, so the save and each room copy below
            // run on separate connections.
            SaveTrainingLocation(appuser.UserId,
                mandator.Id, newTrainingLocationId, title, titleForLearners, lockbox, phoneNumber, faxNumber,
                email, homepage, contactPerson, (TrainingLocationStatus)status.Value, info, comment, null, timeToCancel.Value,
                originalAddress?.Id ?? Guid.Empty, parkingAddress?.Id ?? Guid.Empty, null);

            // The source location's rooms are listed for all statuses in the user's language. Each
            // room is copied (copy flag true) into the new location by its id, after the new
            // location has been saved. The bool result of each room copy is not checked.
            var selectTrainingLocationRooms = GetTrainingLocationRooms(appuser, mandator.Id, location_id, null, appuser.LanguageId);
            foreach (DataRow sourceRow in selectTrainingLocationRooms.Rows)
            {
                MoveCopyRoomToLocation(user_id, CommonHelper.GetGuid(sourceRow["id"]), newTrainingLocationId, true);
            }

            // Annotations are copied last, from the source location id to the new id, under the
            // mandator passed in.
            BOAnnotations.CopyAnnotations(mandator, appuser.UserId, location_id, newTrainingLocationId);
        }

        /// <summary>
        /// Prüft welche Arten von Zuweisungen für die Ressource vorhanden sind.
        /// </summary>
        /// <param name="location_id">Id der Location</param>
        /// <param name="room_id">Id des Raums</param>
        /// <returns>AssignmentType Zugewiesene Ressource</returns>
        public static AssignmentType HasAssignments(Guid? location_id, Guid? room_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            // Both ids are always added, including when they are null.
            spParams.Add(new SqlParameter("@location_id", location_id));
            spParams.Add(new SqlParameter("@room_id", room_id));

            using (DbAccess dbAccess = new DbAccess())
            {
                // The integer from Execute is cast straight to AssignmentType; for example, 3
                // gives Room and 0 gives None. The using statement disposes the access object when
                // the method returns.
                var ret = dbAccess.Execute("sp_GetCountTrainingLocationAssignments", spParams);
                return (AssignmentType)ret;
            }
        }

        /// <summary>
        /// Bereitet eine Mail zu den Medien der Training-Location vor und liefert die Aktion zum Versand
        /// </summary>
        public static Action CollectMailInformationForCanceledMedia(Guid? training_id, Mandator Mandator, AppUser AppUser)
        {
            // A do-nothing action is returned whenever there is nothing to mail, so callers can
            // always invoke the result without a null check.
            Action noopMailSender = () => { };
            if (!training_id.HasValue)
                return noopMailSender;

            // prepare parameters of email
            var dataRowSelectBookings = BOTraining.Select(Mandator.Id, training_id.Value);
            Guid? trainingLocation_id = null;
            if (dataRowSelectBookings != null && !dataRowSelectBookings.IsNull("trainingLocation_id"))
                trainingLocation_id = (Guid)dataRowSelectBookings["trainingLocation_id"];

            // No mail is prepared when the training has no media booked either. GetMediaForItem is
            // queried with the training id as the item id, and an empty table ends the method
            // here.
            if (!trainingLocation_id.HasValue || GetMediaForItem(training_id.Value).Rows.Count == 0)
                return noopMailSender;

            // Email-Vorbereitung
            string codeKey = "Training.MediaRequest";
            string bulletSymbol = "- ";
            string location = string.Empty;
            var locationRow = trainingLocation_id != null ? GetTrainingLocation(trainingLocation_id.Value) : null;
            Guid? locationParkingAdressId = null;
            if (locationRow != null)
            {
                // The learner title wins when it is non-empty; otherwise the internal title is
                // used. The same fallback picks the training title for the context data below.
                location = string.IsNullOrEmpty(locationRow["titleForLearners"].ToString()) ? locationRow["title"].ToString() : locationRow["titleForLearners"].ToString();
                // The location's parking address id feeds the training parking text computed
                // below.
                locationParkingAdressId = CommonHelper.GetGuid(locationRow["parkingAddress_id"]);
            }

            TrainingActionContextData data = new TrainingActionContextData()
            {
                Title = string.IsNullOrEmpty(dataRowSelectBookings["titleForLearners"].ToString()) ? dataRowSelectBookings["title"].ToString() : dataRowSelectBookings["titleForLearners"].ToString(),
                StartDate = CommonHelper.GetDate(dataRowSelectBookings["startdate"]).Value,
                EndDate = CommonHelper.GetDate(dataRowSelectBookings["enddate"]).Value,
                BufferBefore = CommonHelper.GetInt(dataRowSelectBookings["bufferBefore"]),
                BufferAfter = CommonHelper.GetInt(dataRowSelectBookings["bufferAfter"]),
                Location = location,
                OrganizerId = !dataRowSelectBookings.IsNull("organizer_id") ? (Guid?)dataRowSelectBookings["organizer_id"] : null,
                ExternalLink = dataRowSelectBookings.IsNull("externalLink") ? null : dataRowSelectBookings["externalLink"].ToString(),
                ExternalLinkLabel = dataRowSelectBookings.IsNull("externalLinkLabel") ? null : dataRowSelectBookings["externalLinkLabel"].ToString(),
            };

            // Hotel parking is looked up for the training with an empty id list. Training parking
            // comes from the location's parking address id, and the overnight-stay text from the
            // training and the user. All three enter the booking context as plain strings.
            string hotelParkingLocation = BOTrainingAction.GetHotelParkingLocations(training_id, Mandator, new List<Guid>());
            string trainingParkingLocation = BOTrainingAction.GetTrainingParkingLocations(locationParkingAdressId);
            string bookOvernightStayRequested = BOTrainingAction.GetOvernightStay(training_id.Value, AppUser);

            // An empty string is passed as rooom and the location id becomes itemId. The organizer
            // id is taken from the context data built above.
            var contextData = new TrainingBookingContext(data, rooom: string.Empty, hotelParking: hotelParkingLocation,
                trainingLocationParking: trainingParkingLocation, itemId: trainingLocation_id.Value, mandatorId: Mandator.Id, executingUserId: AppUser.UserId, mediaType: bulletSymbol, overnightStay: bookOvernightStayRequested,
                trainingId: training_id, organizerId: data.OrganizerId);

            // The combiner merges the booking context with the mail factory's placeholders and the
            // executing user, and CoordinatedMailSender uses it to fill the message text.
            var combiner = new MessagePlaceholderCombiner<ITrainingBookingContext>(contextData, new TrainingBookingMailFactory(), new ActionExecutingUser());

            var sender = new CoordinatedMailSender(codeKey, contextData, combiner);
            // The recipient carries only the user's language id, which selects the language of the
            // message.
            var mailRecipientInfo = new MailRecipient() { LanguageId = AppUser.LanguageId };
            // Every lookup above runs now; only SendEmail is deferred into the returned action.
            // The mail therefore reflects the data as it stood when this method was called, even
            // if bookings change before the caller runs the action.
            return () =>
            {
                sender.SendEmail(mailRecipientInfo, null);
            };
        }

        /// <summary>
        /// Versendet eine Mail mit Änderungen der Training-Location
        /// </summary>
        /// <param name="appUser">Der aktuelle Benutzer</param>
        /// <param name="codekey">Codekey der Nachricht</param>
        /// <param name="dtStart">Beginn Datum/Zeit der Training</param>
        /// <param name="dtEnd">Ende Datum/Zeit der Training</param>
        /// <param name="location_id">Location_Id der Training</param>
        /// <param name="room_id">(Optional) Gekennzeichnetder Raum der Änderung</param>
        /// <param name="rooms">(Optional) Gekennzeichnete Räume der Änderung</param>
        public static void SendMailNotification(AppUser appUser, string codekey, string title, DateTime? dtStart, DateTime? dtEnd,
            int? bufferBefore, int? bufferAfter, Guid? room_id, Guid? location_id, List<Guid> rooms = null, bool bAttachICSNotification = false, AppointmentMailsICS.Method method = AppointmentMailsICS.Method.PUBLISH, Guid? trainingId = null, Guid? organizerId = null, string externalLink = null, string externalLinkLabel = null)
        {
            // The whole body sits in a try block whose catch logs and swallows every exception. A
            // failed lookup or send never reaches the caller and simply results in no mail.
            try
            {
                DataRow dataRowSelectRoom = null;
                Guid guidLocationId = Guid.Empty;
                string location = string.Empty;

                // First case: no single room, but both a room list and a location id. Each room's
                // name is appended with a comma separator, preferring the learner title. For
                // example, rooms titled Aula (no learner title) and Lab (learner title Raum B)
                // give "Aula, Raum B". Without a room id, and with either the list or the location
                // id missing, the method returns before any mail is built.
                if (room_id == null && rooms != null && location_id != null)
                {
                    guidLocationId = (Guid)location_id;
                    foreach (Guid id in rooms)
                    {
                        DataRow dataRowSelectRoomSingle = GetTrainingLocationRoom(id);
                        // Rooms whose row has an empty id are skipped. A room id that yields no
                        // row at all makes the indexer throw, which the outer catch logs.
                        if (!string.IsNullOrEmpty(dataRowSelectRoomSingle["id"].ToString()))
                        {
                            if (location.Length > 0)
                                location += ", ";
                            location +=
                                (dataRowSelectRoomSingle.IsNull("titleForLearners") ||
                                 string.IsNullOrEmpty(dataRowSelectRoomSingle["titleForLearners"].ToString()))
                                    ? dataRowSelectRoomSingle["title"].ToString()
                                    : dataRowSelectRoomSingle["titleForLearners"].ToString();
                        }
                    }
                    // The location row, whose title becomes the mail's Location, comes from the
                    // location_id argument in this case.
                    dataRowSelectRoom = GetTrainingLocation((Guid)location_id);

                }
                else if (room_id != null)
                {
                    // Second case: a single room id. Its name becomes the room text, and both the
                    // location row and the location id are taken from the room's own location_id
                    // column, so the location_id argument is not used here.
                    DataRow dataRowSelectRoomSingle = GetTrainingLocationRoom((Guid)room_id);
                    location = (dataRowSelectRoomSingle.IsNull("titleForLearners") ||
                                    string.IsNullOrEmpty(dataRowSelectRoomSingle["titleForLearners"].ToString()))
                                        ? dataRowSelectRoomSingle["title"].ToString()
                                        : dataRowSelectRoomSingle["titleForLearners"].ToString();
                    // An empty room name is replaced by the two-character string '' so that the
                    // room text is never empty.
                    if (location.Equals(""))
                        location = "''";
                    dataRowSelectRoom = GetTrainingLocation(CommonHelper.GetGuid(dataRowSelectRoomSingle["location_id"]));
                    guidLocationId = CommonHelper.GetGuid(dataRowSelectRoomSingle["location_id"]);
                }
                else return;

                // Email-Vorbereitung
                TrainingActionContextData data = new TrainingActionContextData()
                {
                    Title = title,
                    StartDate = dtStart,
                    EndDate = dtEnd,
                    BufferBefore = bufferBefore,
                    BufferAfter = bufferAfter,
                    Location = string.IsNullOrEmpty(dataRowSelectRoom["titleForLearners"].ToString()) ? dataRowSelectRoom["title"].ToString() : dataRowSelectRoom["titleForLearners"].ToString(),
                    ExternalLink = externalLink,
                    ExternalLinkLabel = externalLinkLabel,
                };

                // The room text goes into rooom, the parking and overnight-stay texts stay empty,
                // and mediaType is empty. itemId is the resolved location id, from the argument in
                // the first case or from the room in the second.
                var itemContext = new TrainingBookingContext(data, rooom: location, hotelParking: string.Empty,
                    trainingLocationParking: string.Empty, itemId: guidLocationId, mandatorId: appUser.Mandator.Id,
                    executingUserId: appUser.UserId, mediaType: "", overnightStay: "", trainingId: trainingId, organizerId: organizerId);

                var combiner = new MessagePlaceholderCombiner<ITrainingBookingContext>(itemContext, new TrainingBookingMailFactory(), new ActionExecutingUser());

                string alternateViewMIME = null;
                string alternateViewContents = null;

                // A calendar item is built from the same context and location id only when
                // bAttachICSNotification is set. Otherwise both alternate-view values stay null
                // and are passed to SendEmail as null.
                if (bAttachICSNotification)
                {
                    ICSNotification ics = CreateICSNotificationStrings(appUser, method, guidLocationId, itemContext);
                    alternateViewMIME = ics.AlternateViewMIME;
                    alternateViewContents = ics.AlternateViewContents;
                }

                // Unlike CollectMailInformationForCanceledMedia, the mail is sent right away,
                // inside the try block, so a send failure is logged here.
                var sender = new CoordinatedMailSender(codekey, itemContext, combiner);
                var mailRecipientInfo = new MailRecipient() { LanguageId = appUser.LanguageId };
                sender.SendEmail(mailRecipientInfo, null, null, alternateViewMIME, alternateViewContents);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Builds the calendar text for a location mail with AppointmentMailsICS and pairs it with
        /// a MIME type that names the method. For example, Method.PUBLISH gives "text/calendar;
        /// method=PUBLISH". SendMailNotification attaches both as an alternate view.
        /// </summary>
        public static ICSNotification CreateICSNotificationStrings(AppUser appUser, AppointmentMailsICS.Method method, Guid locationId, ITrainingBookingContext itemContext)
        {
            var ics = AppointmentMailsICS.BuildICSItemForLocationMail(itemContext, locationId, method, null, appUser);
            return new ICSNotification
            {
                AlternateViewMIME = $"text/calendar; method={method.ToString()}",
                AlternateViewContents = ics
            };
        }

        /// <summary>
        /// Builds the same kind of calendar alternate view from a training model instead of a
        /// booking context. Location and room names are each gathered in their own try block. A
        /// failure is logged as a warning and leaves that value as an empty string, so the ICS item
        /// is still built from the title and dates.
        /// </summary>
        public static ICSNotification CreateICSNotificationStringsFromTrainingModel(AppUser appUser, AppointmentMailsICS.Method method, Guid locationId, ITrainingModelContext itemContext)
        {
            string title = itemContext.TrainingModel.Title;
            string location = string.Empty;
            string rooms = string.Empty;

            try
            {
                // The location text comes from the model's FullData entry named location. A
                // missing entry or a null value throws and is logged below.
                location = itemContext.TrainingModel.FullData["location"].ToString();
            }
            catch (Exception exception)
            {
                log.Warn("Caught exception when trying to set place holder {location}", exception);
            }

            try
            {
                DataTable dataRowsRooms = GetRoomsForTraining(itemContext.TrainingModel.Id);
                // Room names prefer the learner title when it is present and non-empty, otherwise
                // the title, and are joined with ", ". For example, two rooms give "Aula, Raum B".
                // A null table leaves rooms as an empty string.
                if (dataRowsRooms != null)
                    rooms = $"{string.Join(", ", dataRowsRooms.AsEnumerable().Select(room => room.IsNull("titleForLearners") || string.IsNullOrEmpty(room["titleForLearners"].ToString()) ? room["title"].ToString() : room["titleForLearners"].ToString()))}";
            }
            catch (Exception exception)
            {
                log.Warn("Caught exception when trying to set place holder {room}", exception);
            }



            var ics =
                AppointmentMailsICS.BuildICSForTrainingModel(title
                    , location
                    , rooms
                    , itemContext.TrainingModel.StartDate
                    , itemContext.TrainingModel.EndDate
                    , locationId, method, null, appUser);

            return new ICSNotification
            {
                AlternateViewMIME = $"text/calendar; method={method.ToString()}",
                AlternateViewContents = ics
            };
        }

        #endregion TrainingLocations

        #region TrainingLocationRooms

        /// <summary>
        /// Speichert die Room
        /// </summary>
        /// <param name="currentUser_id">Id des derzeitigen Benutzers</param>
        /// <param name="room_id">Raumid</param>
        /// <param name="location_id">?</param>
        /// <param name="title">Raumbezeichnung</param>
        public static Guid SaveTrainingLocationRoom(int? currentUser_id, Guid room_id, Guid location_id, string title)
        {
            // Same shape as the short location overload: optional fields null, status InActive,
            // sort order 0, no category and no transaction. Here, however, the Guid from the full
            // overload is returned to the caller.
            return SaveTrainingLocationRoom(currentUser_id, room_id, location_id, null, title, null, null, null, null, TrainingLocationStatus.InActive, null, null, 0, null);
        }

        /// <summary>
        /// Speichert die Room
        /// </summary>
        /// <param name="currentUser_id">Id des derzeitigen Benutzers</param>
        /// <param name="room_id">Id der Raums</param>
        /// <param name="location_id">Filialen Id, der Raum gehört</param>
        /// <param name="category_id">Raum Kategorie</param>
        /// <param name="title">Raumbezeichnung</param> 
        /// <param name="titleForLearners">Raum-Bezeichnung für die Teilnehmer</param>
        /// <param name="maxParticipants">max. Anzahl an Teilnehmern</param>
        /// <param name="roomNumber">Raumnummer</param>
        /// <param name="seatingType">Sitzordnung</param>
        /// <param name="status">Raum-Status</param>
        /// <param name="contactPerson">Ansprechpartner</param>
        /// <param name="roomCosts">Raum-Kosten</param>
        /// <param name="sortOrder">Sortierung</param>
        /// <param name="transaction">Die gerade aktive Datenbanktransaktion. Falls eine Datenbanktransaktion aktiv ist, wird die Transaction-Instanz übergeben, ansonsten muss hier null übergeben werden.</param>
        public static Guid SaveTrainingLocationRoom(int? currentUser_id, Guid room_id, Guid location_id, Guid? category_id,
                                        string title, string titleForLearners, int? maxParticipants, string roomNumber,
                                        string seatingType, TrainingLocationStatus status,
                                        string contactPerson, decimal? roomCosts, int sortOrder, SqlTransaction transaction)
        {
            // As in SaveTrainingLocation, a supplied transaction replaces the default access
            // object so that the save runs on the transaction's connection.
            DbAccess dbAccess = new DbAccess();
            if (transaction != null)
            {
                dbAccess = new DbAccess(transaction.Connection, transaction);
            }
            List<SqlParameter> spParams = new List<SqlParameter>();

            if (currentUser_id != null)
                spParams.Add(new SqlParameter("@current_user_id", currentUser_id.Value));

            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@location_id", location_id));

            // category_id, maxParticipants and roomCosts are sent only when set. roomNumber,
            // seatingType and contactPerson are always added, null included.
            if (category_id != null)
                spParams.Add(new SqlParameter("@category_id", category_id));

            // Both titles are cut to 254 characters, exactly as for locations.
            if (title != null && title.Length > 254)
                title = title.Substring(0, 254);
            spParams.Add(new SqlParameter("@title", title));

            if (titleForLearners != null && titleForLearners.Length > 254)
                titleForLearners = titleForLearners.Substring(0, 254);
            spParams.Add(new SqlParameter("@titleForLearners", titleForLearners));

            if (maxParticipants != null)
                spParams.Add(new SqlParameter("@maxParticipants", maxParticipants.Value));

            spParams.Add(new SqlParameter("@roomNumber", roomNumber));
            spParams.Add(new SqlParameter("@seatingType", seatingType));
            spParams.Add(new SqlParameter("@status", (int)status));
            spParams.Add(new SqlParameter("@contactPerson", contactPerson));
            if (roomCosts != null)
                spParams.Add(new SqlParameter("@roomCosts", roomCosts.Value));
            // sortOrder is a plain int here and is always sent; the short overload sends 0.
            spParams.Add(new SqlParameter("@sortOrder", sortOrder));

            try
            {
                int result = dbAccess.Execute("sp_SaveTrainingLocationRoom", spParams);
                // A non-zero result from the procedure raises a plain Exception.
                if (result != 0)
                    throw new Exception("Problems during saving a Training Location Room");
                return location_id;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Holt alle Daten für einen Room ab
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <returns>Daten des Raums</returns>
        public static DataRow GetTrainingLocationRoom(Guid room_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));

            try
            {

                // Returns the row only when exactly one comes back, otherwise null.
                // SendMailNotification reads this row's id, title, titleForLearners and
                // location_id columns.
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationRoom", spParams);
                if (results != null && results.Tables.Count > 0)
                    if (results.Tables[0].Rows.Count == 1)
                        return results.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert die Daten aller Medien zur Raumes
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="language_id">ISO-Code der Sprache</param>
        public static DataTable GetTrainingLocationRoomMedia(Guid room_id, int language_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@language_id", language_id));

            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet results;
                // This overload hands back the procedure's own return code. Anything other than 0
                // becomes a DatabaseException naming the procedure, thrown inside the try block so
                // that the connection is still closed.
                int dbRetval = dbAccess.GetDataSetRows(out results, "sp_GetTrainingLocationRoomMedia", spParams);
                if (dbRetval != 0)
                    throw new DatabaseException("sp_GetTrainingLocationRoomMedia", dbRetval);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert Datatable mit allen Medientypen im Raum
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="language_id">ISO-Code der Sprache</param>
        /// <returns>Datatable mit Medientypinformatinen</returns>
        public static DataTable GetTrainingLocationRoomMediaTypes(Guid room_id, int language_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@language_id", language_id));

            DbAccess dbAccess = new DbAccess();

            try
            {
                DataSet results;
                // Same return-code check as the media list above, with the procedure name carried
                // in the exception.
                int dbRetval = dbAccess.GetDataSetRows(out results, "sp_GetTrainingLocationRoomMediaTypes", spParams);
                if (dbRetval != 0)
                    throw new DatabaseException("sp_GetTrainingLocationRoomMediaTypes", dbRetval);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Weist einem Raum einen Medientyp in der angegebenen Menge zu
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="mediaType_id">Id des Medientyps</param>
        /// <param name="quantity">prod. Quantität</param>
        public static void ApplyMediaTypeToTrainingRoom(Guid room_id, Guid mediaType_id, int quantity)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@mediaType_id", mediaType_id));
            spParams.Add(new SqlParameter("@quantity", quantity));

            DbAccess dbAccess = new DbAccess();
            try
            {
                // The result of Execute is not read; only exceptions from the call reach the
                // caller.
                dbAccess.Execute("sp_ApplyMediaTypeToTrainingRoom", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }


        /// <summary>
        /// Entfernt einen Medientyp aus einem Raum
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="mediaType_id">Id des Medientyps</param>
        public static void RemoveMediaTypeFromTrainingRoom(Guid room_id, Guid? mediaType_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));
            // Without a media type id, the parameter is left off and the call carries only the
            // room id.
            if (mediaType_id != null)
                spParams.Add(new SqlParameter("@mediaType_id", (Guid)mediaType_id));

            DbAccess dbAccess = new DbAccess();
            try
            {
                dbAccess.Execute("sp_RemoveMediaTypeFromTrainingRoom", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Löscht eine Room
        /// </summary>
        /// <param name="currentUser">Der aktuelle Benutzer</param>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="deleteConflict">Art der Löschung</param>
        public static DeleteConflict DeleteTrainingLocationRoom(AppUser currentUser, Guid room_id, DeleteConflict deleteConflict)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@current_user_id", currentUser.UserId));
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@deleteConflict", (int)deleteConflict));

            int ret = 0;
            try
            {
                // The procedure's integer comes back as a DeleteConflict, and the requested mode
                // goes in as an integer. For example, passing CheckConflict sends -1.
                ret = dbAccess.Execute("sp_DeleteTrainingLocationRoom", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return (DeleteConflict)ret;
        }

        /// <summary>
        /// Löscht einen Raum und die TrainingMedia endgültig
        /// </summary>
        /// <param name="room_id">Id des Raums</param>
        /// <param name="location_id">Id der Location</param>
        /// <param name="deleteConflict">Art der Löschung</param>
        public static DeleteConflict DeleteTrainingLocationRoomPhysical(Guid room_id, Guid location_id, DeleteConflict deleteConflict)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@location_id", location_id));
            spParams.Add(new SqlParameter("@deleteConflict", (int)deleteConflict));

            int ret = 0;
            try
            {
                // The room id and its location id are both sent, along with the conflict mode. No
                // user id is sent.
                ret = dbAccess.Execute("sp_DeleteTrainingLocationRoomPhysical", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            // Cast the same way as the other delete methods; for example, a result of 1 reads as
            // Media.
            return (DeleteConflict)ret;
        }

        /// <summary>
        /// Verschiebt oder kopiert einen Raum in eine Location
        /// </summary>
        /// <param name="user_id">Id des aktuellen Benutzers</param>
        /// <param name="room_id">Id des Room</param>
        /// <param name="location_id">Id der Location</param>
        /// <param name="copy">Flag, ob der Vorgang kopieren ist</param>
        public static bool MoveCopyRoomToLocation(int user_id, Guid room_id, Guid location_id, bool copy)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@user_id", user_id));
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@location_id", location_id));
            // copy is sent as 1 or 0. CopyLocation calls this method with copy set to true for
            // every room it duplicates.
            spParams.Add(new SqlParameter("@copy", copy ? 1 : 0));

            try
            {
                // Any non-zero result returns false, and only a zero result reaches true. An
                // exception propagates after the connection has been closed.
                if (dbAccess.Execute("sp_MoveCopyRoomToLocation", spParams) != 0)
                    return false;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return true;
        }

        /// <summary>
        ///  Liefert die Daten aller Räume zur Location
        /// </summary>
        /// <param name="mandator">Der Mandant</param>
        /// <param name="locationId">Id der Location</param>
        /// <param name="status">Status des Raums</param>
        /// <param name="languageId">Id der Sprache</param>
        /// <param name="startDate">StartDate der Schulung</param>
        /// <param name="endDate">EndDate</param>
        public static DataTable GetFreeTrainingLocationRoomsInRange(Mandator mandator, Guid? locationId, int? status, int languageId, DateTime? startDate, DateTime? endDate)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            // When the mandator is set up for multiple mandators, null is sent in place of its Id.
            // The location id is always added, null included.
            spParams.Add(new SqlParameter("@mandator_id", mandator.TrainingsMultiMandator ? (Guid?)null : mandator.Id));
            spParams.Add(new SqlParameter("@location_id", locationId));

            if (status != null)
                spParams.Add(new SqlParameter("@status", status));

            spParams.Add(new SqlParameter("@language_id", languageId));

            // Uses the same procedure as GetTrainingLocationRooms, adding the optional start and
            // end dates, which that method never sends. Each date is added only when set.
            if (startDate != null)
                spParams.Add(new SqlParameter("@startDate", startDate));

            if (endDate != null)
                spParams.Add(new SqlParameter("@endDate", endDate));

            using (DbAccess dbAccess = new DbAccess())
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationRooms", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }

            return null;
        }

        /// <summary>
        /// Lists the rooms of a location in a language, optionally filtered by status. The
        /// multi-mandator switch is read from appUser.Mandator, not from mandator_id; when it is
        /// on, null is sent instead of mandator_id. CopyLocation calls this with a null status, so
        /// that parameter is left off.
        /// </summary>
        public static DataTable GetTrainingLocationRooms(AppUser appUser, Guid mandator_id, Guid? locationId, TrainingLocationStatus? status, int languageId)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@mandator_id", appUser.Mandator.TrainingsMultiMandator ? (Guid?)null : mandator_id));
            spParams.Add(new SqlParameter("@location_id", locationId));

            if (status != null)
                spParams.Add(new SqlParameter("@status", (int)status));

            spParams.Add(new SqlParameter("@language_id", languageId));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationRooms", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Gibt die Trainings einer Location
        /// </summary>
        public static DataTable GetTrainingsByLocation(Guid? mandator_id, Guid? location_id, Guid? assignedRoom_id, Guid? assignedExceptRoom_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            // All four filters are always added, null ones included, so each one reaches the
            // procedure on every call.
            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@location_id", location_id));
            spParams.Add(new SqlParameter("@assignedRoom_id", assignedRoom_id));
            spParams.Add(new SqlParameter("@assignedExceptRoom_id", assignedExceptRoom_id));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingsByLocation", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Liefert die Raum-Buchungen
        /// </summary>
        public static DataTable GetTrainingLocationRoomBookings(Guid? locationId, Guid? roomId, Guid? trainingId, DateTime? startDate, DateTime? endDate)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            // Each filter is added only when set, so any combination from none to all five can be
            // sent.
            if (locationId != null)
                spParams.Add(new SqlParameter("@location_id", locationId));

            if (roomId != null)
                spParams.Add(new SqlParameter("@room_id", roomId));

            if (trainingId != null)
                spParams.Add(new SqlParameter("@training_id", trainingId));

            if (startDate != null)
                spParams.Add(new SqlParameter("@startDate", startDate));

            if (endDate != null)
                spParams.Add(new SqlParameter("@endDate", endDate));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationRoomBookings", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Liefert die Ra_um-Buchungs-Daten
        /// </summary>
        public static DataRow GetTrainingLocationRoomBooking(Guid booking_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@booking_id", booking_id));

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationRoomBooking", spParams);
                // Unlike the single-row readers above, this one returns the first row whenever at
                // least one row exists.
                if (results != null && results.Tables.Count > 0 && results.Tables[0].Rows.Count > 0)
                    return results.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Löscht die angegebenen Termin-Records
        /// </summary>
        public static void DeleteTrainingLocationRoomBooking(Guid booking_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@booking_id", booking_id));

            try
            {
                // The result of Execute is not read, so the method gives no sign of whether a
                // booking was removed.
                dbAccess.Execute("sp_DeleteTrainingLocationRoomBooking", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Bucht einen Raum für eine Training
        /// </summary>
        /// <param name="room_id">Raum_Id</param>
        /// <param name="training_id">Training_Id</param>
        /// <returns>Guid TrainingLocationRoomBooking_Id</returns>
        public static Guid? BookLocationRoomForTraining(Guid room_id, Guid training_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@training_id", training_id));

            // The booking id comes back through an output parameter of type uniqueidentifier. Its
            // value is read after Execute returns and converted with CommonHelper.GetGuidNullable,
            // while Execute's own result is not read.
            SqlParameter paramBooking_id = new SqlParameter("@booking_id", SqlDbType.UniqueIdentifier);
            paramBooking_id.Direction = ParameterDirection.Output;
            spParams.Add(paramBooking_id);

            try
            {
                dbAccess.Execute("sp_BookLocationRoomForTraining", spParams);
                return CommonHelper.GetGuidNullable(paramBooking_id.Value);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Holt eine Liste der Räume ab die zum Training gebucht wurden
        /// </summary>
        /// <param name="training_id">Training Id</param>
        public static DataTable GetRoomsForTraining(Guid training_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@training_id", training_id));

            using (DbAccess dbAccess = new DbAccess())
            {
                // CreateICSNotificationStringsFromTrainingModel uses this table to list room names
                // for the calendar item.
                DataSet results = dbAccess.GetDataSetRows("sp_GetRoomsForTraining", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Removes rooms from a training event. The room id is sent only when it is given;
        /// otherwise the call carries just the training id. Nothing is returned and the Execute
        /// result is not read.
        /// </summary>
        public static void RemoveLocationRoomsFromTrainingEvent(Guid trainingId, Guid? roomId)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@trainingId", trainingId));

            if (roomId.HasValue)
                spParams.Add(new SqlParameter("@roomId", roomId.Value));

            using (DbAccess dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_RemoveLocationRoomsFromTrainingEvent", spParams);
            }
        }

        #endregion TrainingLocationRooms

        #region TrainingMedias

        /// <summary>
        /// Holt die Medien zu einer Roomreservierung
        /// </summary>
        /// <param name="item_id">BookingId</param>
        public static DataTable GetMediaForItem(Guid item_id)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@item_id", item_id));

            using (DbAccess dbAccess = new DbAccess())
            {
                // CollectMailInformationForCanceledMedia calls this with a training id and treats
                // zero rows as nothing to mail.
                DataSet results = dbAccess.GetDataSetRows("sp_GetMediaForItem", spParams);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            return null;
        }

        /// <summary>
        /// Entfernt aus der Reservierung alle Medien
        /// </summary>
        /// <param name="item_id">BookingId</param>
        ///  <param name="mediaId">optional: MediaId</param>
        public static void RemoveMediaFromItem(Guid item_id, Guid? mediaId)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@item_id", item_id));

            // The media id is sent only when it has a value; otherwise the call carries just the
            // item id.
            if (mediaId.HasValue)
                spParams.Add(new SqlParameter("@mediaId", mediaId.Value));

            using (DbAccess dbAccess = new DbAccess())
            {
                dbAccess.Execute("sp_RemoveMediaFromItem", spParams);
            }
        }

        /// <summary>
        /// Bucht ein Media für eine Training
        /// </summary>
        /// <param name="media_id">Media_Id</param>
        /// <param name="item_id">Training_Id</param>
        /// <param name="quantity">Anzahl</param>
        public static void BookMediaForItem(Guid media_id, Guid item_id, int quantity)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@media_id", media_id));
            spParams.Add(new SqlParameter("@item_id", item_id));
            spParams.Add(new SqlParameter("@quantity", quantity));

            try
            {
                // The quantity is sent as given, and the result of Execute is not read.
                dbAccess.Execute("sp_BookMediaForItem", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Speichert die Medien
        /// </summary>
        /// <param name="currentUser_id">Id des derzeitigen Benutzers</param>
        /// <param name="mandator_id">Mandantenid</param>
        /// <param name="media_id">MedienId</param>
        /// <param name="mediaType_id">MedienTypId</param>
        /// <param name="location_id">LocationId</param>
        /// <param name="room_id">RoomId (Raumid)</param>
        /// <param name="title">Bezeichnung</param>
        /// <param name="description">Beschreibung</param>
        /// <param name="quantity">Anzahl</param>
        /// <param name="manufacturer">Hersteller</param>
        /// <param name="serialNumber">Seriennummer</param>
        /// <param name="supplier">Lieferant</param>
        /// <param name="purchaseYear">Beschaffungsjahr</param>
        /// <param name="purchaseCost">Kaufpreis</param>
        /// <param name="inventoryNumber">Inventarnummer</param>
        /// <param name="otherLocation">Abweichender Standort</param>
        /// <param name="transaction">Die gerade aktive Datenbanktransaktion. Falls eine Datenbanktransaktion aktiv ist, wird die Transaction-Instanz übergeben, ansonsten muss hier null übergeben werden.</param>
        public static Guid SaveTrainingLocationMedia(int? currentUser_id, Guid mandator_id, Guid media_id, Guid? mediaType_id,
                                                     Guid? location_id, Guid? room_id, string title, string description,
                                                     int? quantity, string manufacturer, string serialNumber, string supplier,
                                                     int? purchaseYear, decimal? purchaseCost, string inventoryNumber,
                                                     string otherLocation, SqlTransaction transaction = null)
        {
            // The transaction parameter defaults to null. When it is given, the save runs on the
            // transaction's connection, as in the location and room saves.
            DbAccess dbAccess = new DbAccess();
            if (transaction != null)
            {
                dbAccess = new DbAccess(transaction.Connection, transaction);
            }
            List<SqlParameter> spParams = new List<SqlParameter>();

            if (currentUser_id != null)
                spParams.Add(new SqlParameter("@current_user_id", currentUser_id.Value));

            spParams.Add(new SqlParameter("@mandator_id", mandator_id));
            spParams.Add(new SqlParameter("@media_id", media_id));

            // A media type id of Guid.Empty is treated like null and left off. room_id and
            // location_id are always added, null included.
            if (mediaType_id != null && !mediaType_id.Value.Equals(Guid.Empty))
                spParams.Add(new SqlParameter("@mediaType_id", mediaType_id));

            spParams.Add(new SqlParameter("@room_id", room_id));
            spParams.Add(new SqlParameter("@location_id", location_id));

            // Only the title is cut to 254 characters; description and the other text fields are
            // sent at full length.
            if (title != null && title.Length > 254)
                title = title.Substring(0, 254);
            spParams.Add(new SqlParameter("@title", title));

            spParams.Add(new SqlParameter("@description", description));
            spParams.Add(new SqlParameter("@quantity", quantity));
            spParams.Add(new SqlParameter("@manufacturer", manufacturer));
            spParams.Add(new SqlParameter("@serialNumber", serialNumber));
            spParams.Add(new SqlParameter("@supplier", supplier));
            spParams.Add(new SqlParameter("@purchaseYear", purchaseYear));
            spParams.Add(new SqlParameter("@purchaseCost", purchaseCost));
            spParams.Add(new SqlParameter("@inventoryNumber", inventoryNumber));
            spParams.Add(new SqlParameter("@otherLocation", otherLocation));


            try
            {
                int result = dbAccess.Execute("sp_SaveTrainingLocationMedia", spParams);
                // A non-zero result raises a plain Exception; otherwise the media_id passed in is
                // returned.
                if (result != 0)
                    throw new Exception("Problems during saving a Training Location Media");
                return media_id;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Holt alle Daten für ein Medium ab
        /// </summary>
        /// <param name="media_id">Id des Mediums</param>
        /// <returns>Daten des Media</returns>
        public static DataRow GetTrainingLocationMedia(Guid media_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@media_id", media_id));

            try
            {

                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationMedia", spParams);
                if (results != null && results.Tables.Count > 0)
                    if (results.Tables[0].Rows.Count == 1)
                        return results.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Liefert die Daten der gesuchten Medien
        /// </summary>
        /// <param name="mandatorId">optional: Id des Mandanten</param>
        /// <param name="titleFilter">optional: gesuchter Titel (like)</param>
        /// <param name="locationFilter">optional: Id der gesuchten Niederlassung</param>
        /// <param name="roomFilter">optional: Id des gesuchten Raumes</param>
        /// <param name="mediaTypeFilter">optional: Id des gesuchten Medientypes</param>
        /// <param name="manufacturerFilter">optional: Hersteller</param>
        /// <param name="bookingTrainingFilter">optional: Belegt mit Training_Id</param>
        /// <param name="bookingAppointmentFilter">optional: Belegt mit Termin_Id</param>
        /// <param name="startDate">optional: Von Datum</param>
        /// <param name="endDate">optional: Bis Datum</param>
        /// <param name="sortColumn">optional: Name der Sortierspalte (Default: Titel)</param>
        /// <param name="sortOrder">optional: Sortierreihenfolge ("asc" für aufsteigend, "desc" für absteigend, Default: aufsteigend)</param>
        /// <param name="multiMandator">optional: Übergreifen Mandantensuche aktiv (Default: false)</param>
        /// <param name="cursorPos">optional: frei verfügbarer Eintrag für die Pagination (Default: ohne Einschränkung)</param>
        /// <param name="recordsPerPage">optional: frei verfügbarer Eintrag für die Pagination (Default: ohne Einschränkung)</param>
        /// <param name="languageId">die ID der Sprache in der die Ergebnisse dargestellt werden sollen</param>
        /// <param name="freeMediaOnly">von angegebenen Suchkriterien bekommt man nur die verfügbaren Medien in die Ergebnisliste</param>
        /// <param name="maxRecordsInDatabase">Anzahl der maximal vorhandenen Datensätze ohne Einschränkung der Pagination</param>
        /// <returns>Rückgabe der gefundenen Datensätze</returns>
        public static DataTable GetTrainingLocationMedias(Guid? mandatorId,
                                                           string titleFilter, Guid? locationFilter, Guid? roomFilter, Guid? mediaTypeFilter,
                                                           string manufacturerFilter, Guid? bookingTrainingFilter, Guid? bookingAppointmentFilter,
                                                           DateTime? startDate, DateTime? endDate, string sortColumn, string sortOrder,
                                                           bool multiMandator, int? cursorPos, int? recordsPerPage, int languageId,
                                                           bool freeMediaOnly, ref int maxRecordsInDatabase)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            // Guid filters are sent only when they are set and not Guid.Empty, and string filters
            // only when non-empty. An empty Guid or string therefore means no filter.
            if (mandatorId != null)
                spParams.Add(new SqlParameter("@mandator_id", mandatorId));

            if (!string.IsNullOrEmpty(titleFilter))
                spParams.Add(new SqlParameter("@titleFilter", titleFilter));

            if (locationFilter != null && locationFilter != Guid.Empty)
                spParams.Add(new SqlParameter("@locationFilter", locationFilter));

            if (roomFilter != null && roomFilter != Guid.Empty)
                spParams.Add(new SqlParameter("@roomFilter", roomFilter));

            if (mediaTypeFilter != null && mediaTypeFilter != Guid.Empty)
                spParams.Add(new SqlParameter("@mediaTypeFilter", mediaTypeFilter));

            if (!string.IsNullOrEmpty(manufacturerFilter))
                spParams.Add(new SqlParameter("@manufacturerFilter", manufacturerFilter));

            if (bookingTrainingFilter != null && bookingTrainingFilter != Guid.Empty)
                spParams.Add(new SqlParameter("@bookingTrainingFilter", bookingTrainingFilter));

            if (bookingAppointmentFilter != null && bookingAppointmentFilter != Guid.Empty)
                spParams.Add(new SqlParameter("@bookingAppointmentFilter", bookingAppointmentFilter));

            // The date range goes out as the booking start and end date parameters, each only when
            // set.
            if (startDate != null)
                spParams.Add(new SqlParameter("@BookingStartDate", startDate));

            if (endDate != null)
                spParams.Add(new SqlParameter("@BookingEndDate", endDate));

            // The sort column name is lower-cased before it is sent.
            if (!string.IsNullOrEmpty(sortColumn))
                spParams.Add(new SqlParameter("@sortColumn", sortColumn.ToLower()));

            // Any sort order that lower-cases to "asc" is sent as 0, and every other non-empty
            // value as 1. For example, "ASC" gives 0, while "desc" or "down" give 1. A null or
            // empty value leaves the parameter off.
            if (!string.IsNullOrEmpty(sortOrder))
                spParams.Add(new SqlParameter("@sortOrder", sortOrder.ToLower().Equals("asc") ? 0 : 1));

            spParams.Add(new SqlParameter("@multiMandator", multiMandator ? 1 : 0));
            spParams.Add(new SqlParameter("@freeMediaOnly", freeMediaOnly ? 1 : 0));

            // A cursor position or page size of -1 counts the same as null. For example,
            // recordsPerPage of -1 leaves the paging parameter off, while 20 sends 20.
            if (cursorPos != null && cursorPos != -1)
                spParams.Add(new SqlParameter("@cursorPos", cursorPos));

            if (recordsPerPage != null && recordsPerPage != -1)
                spParams.Add(new SqlParameter("@recordsPerPage", recordsPerPage));

            spParams.Add(new SqlParameter("@language_id", languageId));

            // The record count is sent as an InputOutput parameter, starting from the caller's
            // maxRecordsInDatabase value, and is read back after the query.
            var recordCountParam = new SqlParameter("@recordsInDatabase", maxRecordsInDatabase);
            recordCountParam.Direction = ParameterDirection.InputOutput;
            spParams.Add(recordCountParam);

            try
            {
                DataSet results = dbAccess.GetDataSetRows("sp_GetTrainingLocationMedias", spParams);
                if (results != null && results.Tables.Count > 0)
                {
                    // The count is copied back only when a table came back. int.TryParse writes 0
                    // when the value does not parse; for example, DBNull.Value turns into an empty
                    // string and yields 0. If no table comes back, the ref argument keeps the
                    // value it came in with.
                    int.TryParse(recordCountParam.Value.ToString(), out maxRecordsInDatabase);
                    return results.Tables[0];
                }
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Liefert die Liste der eindeutigen Hersteller ohne Datensatz-Restriktionen
        /// </summary>
        /// <returns>Rückgabe der gefundenen Datensätze</returns>
        public static DataTable GetTrainingLocationMediaManufacturers()
        {
            List<SqlParameter> spParams = new List<SqlParameter>();

            DbAccess dbAccess = new DbAccess();
            try
            {
                DataSet results;
                // No parameters are sent. A non-zero return code becomes a DatabaseException, as
                // in the room media readers.
                int dbRetval = dbAccess.GetDataSetRows(out results, "sp_GetTrainingLocationMediaManufacturers", spParams);
                if (dbRetval != 0)
                    throw new DatabaseException("sp_GetTrainingLocationMediaManufacturers", dbRetval);
                if (results != null && results.Tables.Count > 0)
                    return results.Tables[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        ///  Liefert die Menge gebuchter Medien zurück
        ///  <remarks>startDate/endDate und exceptTrainingId für Berechnung der noch für die Schulung zur Buchung verfügbaren Mengen</remarks>
        /// </summary>
        /// <param name="media_id">Id des Mediums</param>
        /// <param name="startDate">lediglich Buchungen berücksichtigen, <i>deren Schulungszeitraum</i> innerhalb von startDate liegt</param>
        /// <param name="endDate">lediglich Buchungen berücksichtigen, <i>deren Schulungszeitraum</i> innerhalb von endDate liegt</param>
        /// <param name="exceptTrainingId">lediglich Buchungen berücksichtigen, deren TrainingId nicht exceptTrainingId ist</param>
        public static int GetTrainingLocationMediaTypeQuantity(Guid media_id, DateTime? startDate = null, DateTime? endDate = null, Guid? exceptTrainingId = null)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> spParams = new List<SqlParameter>();
            // The date range and the excluded training are sent only when given; for example,
            // setting only startDate sends @media_id and @startDate.
            spParams.Add(new SqlParameter("@media_id", media_id));

            if (startDate != null)
                spParams.Add(new SqlParameter("@startDate", startDate));

            if (endDate != null)
                spParams.Add(new SqlParameter("@endDate", endDate));

            if (exceptTrainingId != null)
                spParams.Add(new SqlParameter("@exceptTrainingId", exceptTrainingId));

            try
            {
                // The procedure's integer result is the quantity itself and is returned unchanged.
                return dbAccess.Execute("sp_GetTrainingLocationMediaTypeQuantity", spParams);
            }
            finally
            {
                dbAccess.CloseConnection();
            }
        }

        /// <summary>
        /// Liefert die Zuweisungsart eines Mediums. Es ist enstweder einem Raum zugewiesen oder einer Location.
        /// </summary>
        /// <param name="media_id">Media Id</param>
        /// <returns>DataRow</returns>
        public static DataRow GetMediaTrainingLocation(Guid media_id)
        {
            DbAccess dbAccess = new DbAccess();
            List<SqlParameter> spParams = new List<SqlParameter>();
            spParams.Add(new SqlParameter("@media_id", media_id));

            try
            {

                // Returns the row only when exactly one comes back, otherwise null.
                DataSet results = dbAccess.GetDataSetRows("sp_GetMediaTrainingLocation", spParams);
                if (results != null && results.Tables.Count > 0)
                    if (results.Tables[0].Rows.Count == 1)
                        return results.Tables[0].Rows[0];
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return null;
        }

        /// <summary>
        /// Löscht ein Media
        /// </summary>
        /// <param name="currentUser">Der aktuelle Benutzer</param>
        /// <param name="media_id">Media Id</param>
        public static bool DeleteTrainingLocationMedia(AppUser currentUser, Guid media_id)
        {
            DbAccess dbAccess = new DbAccess();

            List<SqlParameter> spParams = new List<SqlParameter>();

            spParams.Add(new SqlParameter("@current_user_id", currentUser.UserId));
            spParams.Add(new SqlParameter("@media_id", media_id));

            try
            {
                // Returns true only when Execute returns 0; any other result gives false.
                // Exceptions propagate after the connection has been closed.
                if (dbAccess.Execute("sp_DeleteTrainingLocationMedia", spParams) != 0)
                    return false;
            }
            finally
            {
                dbAccess.CloseConnection();
            }
            return true;
        }
        #endregion TrainingMedias

        /// <summary>
        /// The save methods send these statuses to the procedures as the integers 0 to 2, and
        /// CopyLocation casts the stored integer back to this type.
        /// </summary>
        [Serializable]
        public enum TrainingLocationStatus
        {
            InActive = 0,
            InProgress = 1,
            Published = 2
        }

        /// <summary>
        /// HasAssignments reads these values back from the assignment count procedure; 0 stands for
        /// None.
        /// </summary>
        [Serializable]
        public enum AssignmentType
        {
            None = 0,
            Training = 1,
            Media = 2,
            Room = 3,
        }

        /// <summary>
        /// The delete methods use this type in both directions: the caller's value goes in as an
        /// integer and the procedure's integer comes back as this type. CheckConflict is -1, and
        /// MediaAndBooking is 3, the sum of Media (1) and Booking (2).
        /// </summary>
        [Serializable]
        public enum DeleteConflict
        {
            CheckConflict = -1,
            None = 0,
            Media = 1,
            Booking = 2,
            MediaAndBooking = 3
        }

        /// <summary>
        /// Defines value equality for location models. Two instances match when they are the same
        /// reference or when, both non-null and of the same runtime type, all text fields, status,
        /// sort order, cancellation period, both addresses and the annotations agree. Addresses are
        /// compared through BOOrganisationUnits.AddressViewComparer and annotations through
        /// BOAnnotations.ViewComparer.
        /// </summary>
        private sealed class TrainingLocationModelViewComparer : IEqualityComparer<TrainingLocationModel>
        {
            public bool Equals(TrainingLocationModel x, TrainingLocationModel y)
            {
                // The same reference, including both null, is equal. One null argument or
                // differing runtime types is unequal, so a derived model never equals a base one.
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null || x.GetType() != y.GetType())
                    return false;

                // Strings go through ValueEquality.AreStringsEqual, and the && chain stops at the
                // first mismatch.
                return ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners)
                       && BOOrganisationUnits.AddressViewComparer.Equals(x.Address, y.Address)
                       && ValueEquality.AreStringsEqual(x.Lockbox, y.Lockbox)
                       && ValueEquality.AreStringsEqual(x.PhoneNumber, y.PhoneNumber)
                       && ValueEquality.AreStringsEqual(x.FaxNumber, y.FaxNumber)
                       && ValueEquality.AreStringsEqual(x.Email, y.Email)
                       && ValueEquality.AreStringsEqual(x.Homepage, y.Homepage)
                       && ValueEquality.AreStringsEqual(x.ContactPerson, y.ContactPerson)
                       && x.Status == y.Status
                       && x.SortOrder == y.SortOrder
                       && ValueEquality.AreStringsEqual(x.Info, y.Info)
                       && ValueEquality.AreStringsEqual(x.Comment, y.Comment)
                       && x.TimeToCancel == y.TimeToCancel
                       && BOOrganisationUnits.AddressViewComparer.Equals(x.ParkingAddress, y.ParkingAddress)
                       && BOAnnotations.ViewComparer.Equals(x, y);
            }

            public int GetHashCode(TrainingLocationModel obj)
            {
                // Hashes exactly the sixteen values that Equals compares, using the matching
                // helpers for addresses and annotations. Two models that Equals accepts therefore
                // get the same hash, as long as those helpers agree with their own Equals.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.Title),
                    HashUtilities.HashString(obj.TitleForLearners),
                    BOOrganisationUnits.AddressViewComparer.GetHashCode(obj.Address),
                    HashUtilities.HashString(obj.Lockbox),
                    HashUtilities.HashString(obj.PhoneNumber),
                    HashUtilities.HashString(obj.FaxNumber),
                    HashUtilities.HashString(obj.Email),
                    HashUtilities.HashString(obj.Homepage),
                    HashUtilities.HashString(obj.ContactPerson),
                    obj.Status.GetHashCode(),
                    obj.SortOrder, // can be null
                    HashUtilities.HashString(obj.Info),
                    HashUtilities.HashString(obj.Comment),
                    obj.TimeToCancel.GetHashCode(),
                    BOOrganisationUnits.AddressViewComparer.GetHashCode(obj.ParkingAddress),
                    BOAnnotations.ViewComparer.GetHashCode(obj));
            }
        }

        /// <summary>
        /// Defines value equality for room models over thirteen values, including the location and
        /// category ids, the media type dictionary compared with
        /// ValueEquality.AreDictionariesEqual, the costs and the annotations. It uses the same
        /// reference, null and runtime-type checks as the location comparer.
        /// </summary>
        private sealed class TrainingLocationRoomModelViewComparer : IEqualityComparer<TrainingLocationRoomModel>
        {
            public bool Equals(TrainingLocationRoomModel x, TrainingLocationRoomModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null || x.GetType() != y.GetType())
                    return false;

                return ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && ValueEquality.AreNullableGuidsEqual(x.Location_id, y.Location_id)
                       && ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners)
                       && ValueEquality.AreNullableIntsEqual(x.MaxParticipants, y.MaxParticipants)
                       && ValueEquality.AreNullableGuidsEqual(x.Category_id, y.Category_id)
                       && ValueEquality.AreDictionariesEqual(x.MediaTypes, y.MediaTypes)
                       && ValueEquality.AreStringsEqual(x.RoomNumber, y.RoomNumber)
                       && ValueEquality.AreStringsEqual(x.SeatingType, y.SeatingType)
                       && ValueEquality.AreStringsEqual(x.ContactPerson, y.ContactPerson)
                       && ValueEquality.AreNullableDecimalsEqual(x.RoomCosts, y.RoomCosts)
                       && x.Status == y.Status
                       && x.SortOrder == y.SortOrder
                       && BOAnnotations.ViewComparer.Equals(x, y);
            }

            public int GetHashCode(TrainingLocationRoomModel obj)
            {
                // Empty nullable values hash to 0; for example, a null MaxParticipants hashes the
                // same as 0. That only adds collisions, because Equals still tells the two apart.
                // Annotations are hashed item by item with BOAnnotations.AnnotationViewComparer.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.Title),
                    obj.Location_id.HasValue ? obj.Location_id.Value.GetHashCode() : 0,
                    HashUtilities.HashString(obj.TitleForLearners),
                    obj.MaxParticipants.GetValueOrDefault(),
                    obj.Category_id.HasValue ? obj.Category_id.GetHashCode() : 0, // Category_id is a nullable Guid
                    HashUtilities.HashDictionaryValues(obj.MediaTypes),
                    HashUtilities.HashString(obj.RoomNumber),
                    HashUtilities.HashString(obj.SeatingType),
                    HashUtilities.HashString(obj.ContactPerson),
                    obj.RoomCosts.GetHashCode(),
                    obj.Status.GetHashCode(),
                    obj.SortOrder,
                    HashUtilities.HashEnumerableValues(obj.Annotations, BOAnnotations.AnnotationViewComparer.GetHashCode));
            }
        }

        /// <summary>
        /// Defines value equality for media models over fifteen values: the media, type, location
        /// and room ids, quantity, purchase data, the descriptive texts and the annotations. The
        /// null and runtime-type checks are the same as in the other comparers.
        /// </summary>
        private sealed class TrainingLocationMediaModelViewComparer : IEqualityComparer<TrainingLocationMediaModel>
        {
            public bool Equals(TrainingLocationMediaModel x, TrainingLocationMediaModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null || x.GetType() != y.GetType())
                    return false;

                return ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && ValueEquality.AreNullableGuidsEqual(x.Media_id, y.Media_id)
                       && ValueEquality.AreNullableGuidsEqual(x.MediaType_id, y.MediaType_id)
                       && ValueEquality.AreNullableIntsEqual(x.Quantity, y.Quantity)
                       && ValueEquality.AreStringsEqual(x.InventoryNumber, y.InventoryNumber)
                       && ValueEquality.AreStringsEqual(x.Description, y.Description)
                       && ValueEquality.AreStringsEqual(x.Supplier, y.Supplier)
                       && ValueEquality.AreNullableIntsEqual(x.PurchaseYear, y.PurchaseYear)
                       && ValueEquality.AreNullableDecimalsEqual(x.PurchaseCost, y.PurchaseCost)
                       && ValueEquality.AreNullableGuidsEqual(x.Location_id, y.Location_id)
                       && ValueEquality.AreNullableGuidsEqual(x.Room_id, y.Room_id)
                       && ValueEquality.AreStringsEqual(x.SerialNumber, y.SerialNumber)
                       && ValueEquality.AreStringsEqual(x.Manufacturer, y.Manufacturer)
                       && ValueEquality.AreStringsEqual(x.OtherLocation, y.OtherLocation)
                       && BOAnnotations.ViewComparer.Equals(x, y);
            }

            public int GetHashCode(TrainingLocationMediaModel obj)
            {
                // Covers the same fifteen values as Equals, in a different order. The order here
                // only changes the hash value, not which models count as equal.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.Title),
                    obj.Media_id.HasValue ? obj.Media_id.GetHashCode() : 0, // Media_id is a nullable Guid
                    obj.MediaType_id.HasValue ? obj.MediaType_id.GetHashCode() : 0, // MediaType_id is a nullable Guid
                    obj.Quantity.GetValueOrDefault(),
                    HashUtilities.HashString(obj.Manufacturer),
                    HashUtilities.HashString(obj.OtherLocation),
                    HashUtilities.HashString(obj.SerialNumber),
                    HashUtilities.HashString(obj.Supplier),
                    obj.PurchaseYear.GetValueOrDefault(),
                    obj.PurchaseCost.HasValue ? obj.PurchaseCost.GetHashCode() : 0, // PurchaseCost is a nullable decimal
                    HashUtilities.HashString(obj.InventoryNumber),
                    HashUtilities.HashString(obj.Description),
                    obj.Location_id.HasValue ? obj.Location_id.GetHashCode() : 0, // Location_id is a nullable Guid
                    obj.Room_id.HasValue ? obj.Room_id.GetHashCode() : 0, // Room_id is a nullable Guid
                    BOAnnotations.ViewComparer.GetHashCode(obj));
            }
        }

        /// <summary>
        /// One instance of each comparer is created at type initialization and handed out by the
        /// static properties at the top of the class. The comparers hold no fields, so a single
        /// instance serves every caller.
        /// </summary>
        private static readonly IEqualityComparer<TrainingLocationModel> LocationViewModelComparerInstance = new TrainingLocationModelViewComparer();

        private static readonly IEqualityComparer<TrainingLocationRoomModel> RoomViewModelComparerInstance = new TrainingLocationRoomModelViewComparer();

        private static readonly IEqualityComparer<TrainingLocationMediaModel> MediaViewModelComparerInstance = new TrainingLocationMediaModelViewComparer();
    }
}
