using System.Runtime.InteropServices;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// A model that has a title to show for it (in lists, breadcrumbs, messages).
    /// </summary>
    [ComVisible(true)]
    public interface ITitledModel
    {
        string ModelTitle { get; }
    }
}
