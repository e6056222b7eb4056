using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// Marks a model member that is left out when a model is compared with its view (e.g. ids, change tracking, audit data).
    /// </summary>
    [ComVisible(true)]
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class NotViewEquatableAttribute : Attribute
    {
    }
}
