using Veldabex.BizObjects.Configuration;

namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		private VeldabexSettings _veldabexSettings;

		/// <summary>The mandator's settings, grouped (read through <see cref="GetSetting"/>).</summary>
		public VeldabexSettings VeldabexSettings
		{
			get { return _veldabexSettings ?? (_veldabexSettings = new VeldabexSettings(GetSetting)); }
		}
	}
}
