using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IAreaLink
    {
        string Title { get; }

        string Link { get; }

        string LinkExternal { get; }
    }
}
