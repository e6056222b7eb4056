using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IPostingLink
    {
        string Title { get; }

        string Link { get; }

        string LinkExternal { get; }
    }
}
