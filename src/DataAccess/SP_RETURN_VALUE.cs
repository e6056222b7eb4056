using System.Runtime.InteropServices;

namespace Veldabex.DataAccess
{
    /// <summary>
    /// Return values of the stored procedures.
    /// </summary>
    [ComVisible(true)]
    public enum SP_RETURN_VALUE
    {
        OK = 0
    }
}
