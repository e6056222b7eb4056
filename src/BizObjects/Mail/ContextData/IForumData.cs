/*
 * Names a forum by its name and its external name.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IForumData
    {
        string Name { get; }

        string ExternalName { get; }
    }
}
