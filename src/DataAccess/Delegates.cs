/*
 * Declares three COM-visible delegate types: two event handlers taking a sender and event
 * arguments, and one parameterless callback.
 */
using System.Runtime.InteropServices;

namespace Veldabex.DataAccess
{
    [ComVisible(true)]
    public delegate void KryptoErrorEventHandler(object sender, KryptoErrorEventArgs e);

    [ComVisible(true)]
    public delegate void KryptoMsgEventHandler(object sender, KryptoMsgEventArgs e);

    [ComVisible(true)]
    public delegate void ScriptExecuter_GUIRefresh();
}
