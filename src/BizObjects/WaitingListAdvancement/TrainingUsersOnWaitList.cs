using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.WaitingListAdvancement
{
	/// <summary>
	/// A user on the waiting list of a training (a row of sp_GetUsersOnWaitlist), in the order of the list.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class TrainingUsersOnWaitList
	{
		public int UserId { get; set; }
	}
}
