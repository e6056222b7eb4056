/*
 * Marks an area link; it adds nothing to the IBaseLink members.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IAreaLink : IBaseLink
    {
    }
}
