namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		/// <summary>Viewer options given to newly imported themes.</summary>
		public BOTheme.ThemeViewerOptions DefaultThemeViewerOptions
		{
			get { return Setting("Themes.DefaultViewerOptions", default(BOTheme.ThemeViewerOptions)); }
		}
	}
}
