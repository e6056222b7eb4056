using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// User data access of the Veldabex API (implemented by <see cref="BOUser"/>).
    /// No code calls members through this interface yet.
    /// </summary>
    [ComVisible(true)]
    public interface IApiUserData
    {
    }
}
