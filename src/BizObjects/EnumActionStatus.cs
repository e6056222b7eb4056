using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// State of an action written to the action protocol that is not finished when it is logged.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum EnumActionStatus
    {
        /// <summary>the action is queued and executed later</summary>
        InQueue = 1
    }
}
