using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.WaitingListAdvancement
{
	/// <summary>
	/// The booking status of a user in a training (a row of sp_GetUserTrainingStatuses and sp_GetUserTrainingWaitList).
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class UserTrainingStatus
	{
		public Guid Training_id { get; set; }

		public Guid TrainingTitle_id { get; set; }

		/// <summary>
		/// The name of the <see cref="BOTraining.BookingStatus"/>, e.g. "S30_BOOKED".
		/// </summary>
		public string StatusCode { get; set; }
	}
}
