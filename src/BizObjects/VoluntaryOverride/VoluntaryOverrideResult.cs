/*
 * COM-visible outcome codes with fixed values; None is 0, which is also the enum default.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.VoluntaryOverride
{
    [ComVisible(true)]
    public enum VoluntaryOverrideResult
    {
        None = 0,
        Succeeded = 1,
        OverrideAlreadyInProgress = 2,
        ActiveSessionError = 3,
        TimedOut = 4,
        UnexpectedError = 5
    }
}
