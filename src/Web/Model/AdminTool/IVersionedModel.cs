using System.Runtime.InteropServices;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// A model that is stored in versions; null: the current version.
    /// </summary>
    [ComVisible(true)]
    public interface IVersionedModel
    {
        int? Version { get; set; }
    }
}
