namespace Veldabex.BizObjects
{
	public partial class AppUser
	{
		private bool? _hasQualification;

		/// <summary>Whether the user is assigned to at least one qualification.</summary>
		public bool HasQualification
		{
			get
			{
				if (_hasQualification == null)
				{
					_hasQualification = BOQualifications.GetUserQualifications(UserId, MandantId, false, false, false).Rows.Count > 0;
				}
				return _hasQualification.Value;
			}
		}
	}
}
