using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VirtualClassRoom
{
    /// <summary>
    /// The vitero session of a booking. Nothing in Veldabex uses any member of it yet: it is only imported
    /// (<c>using static</c>) by the training actions.
    /// </summary>
    [ComVisible(true)]
    public static class ViteroSessionInformation
    {
    }
}
