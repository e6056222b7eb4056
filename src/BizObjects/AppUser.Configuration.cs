using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects
{
	public partial class AppUser
	{
		/// <summary>The settings of the user's mandator.</summary>
		public VeldabexSettings VeldabexSettings
		{
			get { return Mandator.VeldabexSettings; }
		}
	}
}
