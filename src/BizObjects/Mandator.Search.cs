namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		/// <summary>Where the search looks (database, file system or both).</summary>
		public BOSearch.SearchMechanism SearchMechanism
		{
			get { return Setting("Search.Mechanism", BOSearch.SearchMechanism.DATABASE); }
		}
	}
}
