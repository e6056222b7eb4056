using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Roles that users get when they are created (ids of <see cref="BORole"/>).
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum Role
    {
        /// <summary>a self registered user: a learner</summary>
        registereduser = BORole.ROLE_ID_LEARNER
    }
}
