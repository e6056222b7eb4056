namespace Veldabex.BizObjects.VirtualClassRoom
{
	/// <summary>
	/// The members of <see cref="IVirtualClassRoomAPI"/> that vitero has no counterpart of, or that only map to others.
	/// </summary>
	internal partial class ViteroAPI
	{
		private const int ErrorCodeNotSupported = 2; // "unknown error" of vitero: there is no code of its own for it

		/// <summary>
		/// Only the user name of viteroUser is used. A null viteroUser throws.
		/// </summary>
		public string GetUserID(IVirtualClassRoomUser viteroUser, string mandatorName)
		{
			return GetUserID(viteroUser.UserName, mandatorName);
		}

		/// <summary>
		/// vitero hands out no upload address for user pictures (they are sent with <see cref="UploadUserPicture"/>): always empty, with <see cref="LastError"/> set.
		/// </summary>
		public string GetUploadUserPictureURL(string userID)
		{
			SetLastError("vitero has no upload address for user pictures; use UploadUserPicture", ErrorCodeNotSupported);
			return string.Empty;
		}

		/// <summary>
		/// This forwards to the string overload, so it always returns empty and sets LastError.
		/// </summary>
		public string GetUploadUserPictureURL(IVirtualClassRoomUser viteroUser)
		{
			return GetUploadUserPictureURL(viteroUser.UserID);
		}

		/// <summary>
		/// A vitero booking has no schedule apart from its own times (changed with <see cref="EditActivity"/>): always false, with <see cref="LastError"/> set.
		/// </summary>
		public bool EditActivitySchedule(VirtualClassRoomActivitySchedule activitySchedule)
		{
			return SetLastError("vitero bookings have no schedule of their own; use EditActivity", ErrorCodeNotSupported);
		}
	}
}
