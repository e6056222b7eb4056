using System.Runtime.InteropServices;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.ThemeImport
{
    /// <summary>
    /// One step of the import of a theme: fills the model of the theme being imported.
    /// </summary>
    [ComVisible(true)]
    public interface IThemeImporter
    {
        /// <summary>
        /// Fills <paramref name="themeModel"/>; false when the import failed (no further steps are to be taken).
        /// </summary>
        bool ImportManifest(ThemeModel themeModel);
    }
}
