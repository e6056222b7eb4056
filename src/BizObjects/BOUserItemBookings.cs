using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects
{
	/// <summary>
	/// Booking requests and booking states of users for items (request, approval, denial, cancellation, ...).
	/// </summary>
	[ComVisible(true)]
	public class BOUserItemBookings
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(BOUserItemBookings));

		/// <summary>
		/// The booking actions an item booking action factory hands out.
		/// </summary>
		[Serializable]
		public enum ActionType
		{
			APPROVE,
			DENY,
			REMOVE,
			REQUEST,
			DIRECT_ASSIGNMENT,
			CANCEL,
			CURRICULUM_BOOKING,
			CURRICULUM_CANCEL_BOOKING,
			CURRICULUM_RESTART_BOOKING
		}

		/// <summary>
		/// How many requests for an item meet how many places left (seats and waiting list).
		/// </summary>
		[Serializable]
		[ComVisible(true)]
		public class ParticipantsLimitInfo
		{
			public Guid ItemId { get; set; }
			public string ItemTitle { get; set; }
			public int RequestsCount { get; set; }
			public int PlacesLeft { get; set; }
			public int PlacesLeftOnWaitlist { get; set; }
			public bool WaitlistPossible { get; set; }
		}

		/// <summary>
		/// A row of the expiration period check of trainings (sp_CheckTrainingsExpirationPeriods).
		/// </summary>
		[Serializable]
		[ComVisible(true)]
		public class ExpiredPeriodInfo
		{
		}

		/// <summary>
		/// Saves a booking request of a user for an item with the given state.
		/// </summary>
		/// <returns>true if the request was saved</returns>
		public static bool SaveUserItemRequest(int userId, Guid itemId, BookingState state, string reason, string expectations, BOTraining.OvernightOption overnightOption, int currentUserId)
		{
			return SaveUserItemBooking("sp_SaveUserItemRequest", userId, itemId, state, reason, expectations, overnightOption, currentUserId);
		}

		/// <summary>
		/// Saves the booking state of a user for an item.
		/// </summary>
		/// <returns>true if the booking state was saved</returns>
		public static bool SaveUserItemBookingStatus(int userId, Guid itemId, BookingState state, string reason, string expectations, BOTraining.OvernightOption overnightOption, int currentUserId)
		{
			return SaveUserItemBooking("sp_SaveUserItemBookingStatus", userId, itemId, state, reason, expectations, overnightOption, currentUserId);
		}

		private static bool SaveUserItemBooking(string storedProcedure, int userId, Guid itemId, BookingState state, string reason, string expectations, BOTraining.OvernightOption overnightOption, int currentUserId)
		{
			List<SqlParameter> arguments = new List<SqlParameter>
			{
				new SqlParameter("@user_id", SqlDbType.Int) { Value = userId },
				new SqlParameter("@item_id", SqlDbType.UniqueIdentifier) { Value = itemId },
				new SqlParameter("@bookingState", SqlDbType.NVarChar, 50) { Value = state.ToString() },
				new SqlParameter("@reason", SqlDbType.NVarChar) { Value = (object)reason ?? DBNull.Value },
				new SqlParameter("@expectations", SqlDbType.NVarChar) { Value = (object)expectations ?? DBNull.Value },
				new SqlParameter("@overnightOption", SqlDbType.Int) { Value = (int)overnightOption },
				new SqlParameter("@currentUser_id", SqlDbType.Int) { Value = currentUserId }
			};

			try
			{
				using (DbAccess db = new DbAccess())
				{
					return db.Execute(storedProcedure, arguments) == 0;
				}
			}
			catch (SqlException ex)
			{
				log.Error($"SQL Exception occurred when executing '{storedProcedure}' for user {userId} and item {itemId}", ex);
				return false;
			}
		}
	}
}
