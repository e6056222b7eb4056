using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Model.AdminTool
{
    /// <summary>
    /// A model that is told when one of its parts (e.g. a <see cref="LanguageText"/>) changed.
    /// </summary>
    [ComVisible(true)]
    public interface INotifyChange
    {
        void NotifyChange();
    }
}
