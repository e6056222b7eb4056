using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Technical users of a mandator (sp_GetSpecialUser, @userType).
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum UserType
    {
        /// <summary>the user that scripts, imports and jobs act as</summary>
        Script = 1,
        /// <summary>the user that the application's own actions are done as</summary>
        System = 2
    }
}
