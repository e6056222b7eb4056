using System.Runtime.InteropServices;
using Veldabex.Core;

namespace Veldabex.BizObjects.DataAccess
{
    /// <summary>
    /// User operations used by the Veldabex API.
    /// </summary>
    [ComVisible(true)]
    public interface IApiUserData
    {
        Result Delete(int userId, int currentUserId);

        Result Delete(int userId, int currentUserId, bool trainerTeamsLinkEnabled);
    }
}
