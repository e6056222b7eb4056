/*
 * Mail context that adds two strings to the coordinated context: the item name and the
 * WbtUpdateInfo text.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IWbtReImportUpdateInformationContext : ICoordinatedMailContext
    {
        string ItemName { get; }

        string WbtUpdateInfo { get; }
    }
}
