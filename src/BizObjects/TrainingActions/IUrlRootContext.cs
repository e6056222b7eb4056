/*
 * COM-visible contract exposing one read-only string property, UrlRoot.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
    [ComVisible(true)]
    public interface IUrlRootContext
    {
        string UrlRoot { get; }
    }
}
