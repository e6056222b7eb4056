using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.DataAccess;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Hotels offered for the overnight stays of training events: their data, the training events they are assigned to and the
    /// overnight stays of the participants.
    /// </summary>
    [ComVisible(true)]
    public class BOHotels
    {
        /// <summary>
        /// State of a hotel (column status), like the state of a training location.
        /// </summary>
        [Serializable]
        public enum HotelStatus
        {
            InActive = 0,
            InProgress = 1,
            Published = 2
        }

        /// <summary>
        /// The hotel with the given id (its data, address_id, parkingAddress_id, assignedCount, created/modified data); null when there is none.
        /// </summary>
        public static DataRow GetHotel(Guid hotelId)
        {
            var parms = new List<SqlParameter> { new SqlParameter("@hotel_id", SqlDbType.UniqueIdentifier) { Value = hotelId } };
            DataTable table = DbProcedures.GetTable("sp_GetHotel", parms);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        /// <summary>
        /// The hotels assigned to the training event (hotel_id, title, parkingAddress_id, ...), in their order; with
        /// <paramref name="userId"/> also the overnight stay the user booked there.
        /// </summary>
        public static DataTable GetHotelsForTrainingEvent(Guid trainingId, int? userId = null)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = trainingId },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = (object)userId ?? DBNull.Value }
            };
            return DbProcedures.GetTable("sp_GetHotelsForTrainingEvent", parms);
        }

        /// <summary>
        /// The overnight stay (overnightStartDate, overnightEndDate, hotel_id) the user booked for the training event; no rows when there is none.
        /// </summary>
        public static DataTable GetOvernightDateForTrainingUser(Guid? trainingId, int? userId)
        {
            if (!trainingId.HasValue || !userId.HasValue)
            {
                return new DataTable();
            }

            var parms = new List<SqlParameter>
            {
                new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = trainingId.Value },
                new SqlParameter("@user_id", SqlDbType.Int) { Value = userId.Value }
            };
            return DbProcedures.GetTable("sp_GetOvernightDateForTrainingUser", parms);
        }

        /// <summary>
        /// Assigns the hotel to the training event at position <paramref name="sortOrder"/>; true when it was assigned.
        /// </summary>
        public static bool ApplyHotelToTrainingEvent(Guid hotelId, Guid trainingId, int sortOrder)
        {
            const string sp = "sp_ApplyHotelToTrainingEvent";
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@hotel_id", SqlDbType.UniqueIdentifier) { Value = hotelId },
                new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = trainingId },
                new SqlParameter("@sortOrder", SqlDbType.Int) { Value = sortOrder }
            };
            return DbProcedures.TryExecute(sp, parms, string.Format("hotel '{0}' and training '{1}'", hotelId, trainingId));
        }

        /// <summary>
        /// Takes the hotel from the training event.
        /// </summary>
        public static void RemoveHotelsFromTrainingEvent(Guid trainingId, Guid hotelId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@training_id", SqlDbType.UniqueIdentifier) { Value = trainingId },
                new SqlParameter("@hotel_id", SqlDbType.UniqueIdentifier) { Value = hotelId }
            };
            DbProcedures.Execute("sp_RemoveHotelFromTrainingEvent", parms);
        }

        /// <summary>
        /// Creates or changes the hotel <paramref name="hotelId"/>.
        /// </summary>
        public static void SaveHotel(int? currentUserId, Guid mandatorId, Guid hotelId, string title, string titleForLearners, string lockbox,
            string phoneNumber, string faxNumber, string email, string homepage, string contactPerson, HotelStatus status, string info,
            string comment, decimal? package, decimal? singleRoom, decimal? doubleRoom, decimal? lunchPackage, decimal? dinnerPackage,
            string iban, string swift, int timeToCancel, Guid addressId, Guid parkingAddressId)
        {
            var parms = new List<SqlParameter>
            {
                new SqlParameter("@currentUser_id", SqlDbType.Int) { Value = (object)currentUserId ?? DBNull.Value },
                new SqlParameter("@mandator_id", SqlDbType.UniqueIdentifier) { Value = mandatorId },
                new SqlParameter("@hotel_id", SqlDbType.UniqueIdentifier) { Value = hotelId },
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = (object)title ?? DBNull.Value },
                new SqlParameter("@titleForLearners", SqlDbType.NVarChar) { Value = (object)titleForLearners ?? DBNull.Value },
                new SqlParameter("@lockbox", SqlDbType.NVarChar) { Value = (object)lockbox ?? DBNull.Value },
                new SqlParameter("@phoneNumber", SqlDbType.NVarChar) { Value = (object)phoneNumber ?? DBNull.Value },
                new SqlParameter("@faxNumber", SqlDbType.NVarChar) { Value = (object)faxNumber ?? DBNull.Value },
                new SqlParameter("@email", SqlDbType.NVarChar) { Value = (object)email ?? DBNull.Value },
                new SqlParameter("@homepage", SqlDbType.NVarChar) { Value = (object)homepage ?? DBNull.Value },
                new SqlParameter("@contactPerson", SqlDbType.NVarChar) { Value = (object)contactPerson ?? DBNull.Value },
                new SqlParameter("@status", SqlDbType.Int) { Value = (int)status },
                new SqlParameter("@info", SqlDbType.NVarChar) { Value = (object)info ?? DBNull.Value },
                new SqlParameter("@comment", SqlDbType.NVarChar) { Value = (object)comment ?? DBNull.Value },
                new SqlParameter("@package", SqlDbType.Decimal) { Value = (object)package ?? DBNull.Value },
                new SqlParameter("@singleRoom", SqlDbType.Decimal) { Value = (object)singleRoom ?? DBNull.Value },
                new SqlParameter("@doubleRoom", SqlDbType.Decimal) { Value = (object)doubleRoom ?? DBNull.Value },
                new SqlParameter("@lunchPackage", SqlDbType.Decimal) { Value = (object)lunchPackage ?? DBNull.Value },
                new SqlParameter("@dinnerPackage", SqlDbType.Decimal) { Value = (object)dinnerPackage ?? DBNull.Value },
                new SqlParameter("@iban", SqlDbType.NVarChar) { Value = (object)iban ?? DBNull.Value },
                new SqlParameter("@swift", SqlDbType.NVarChar) { Value = (object)swift ?? DBNull.Value },
                new SqlParameter("@timeToCancel", SqlDbType.Int) { Value = timeToCancel },
                new SqlParameter("@address_id", SqlDbType.UniqueIdentifier) { Value = addressId == Guid.Empty ? DBNull.Value : (object)addressId },
                new SqlParameter("@parkingAddress_id", SqlDbType.UniqueIdentifier) { Value = parkingAddressId == Guid.Empty ? DBNull.Value : (object)parkingAddressId }
            };
            DbProcedures.Execute("sp_SaveHotel", parms);
        }
    }
}
