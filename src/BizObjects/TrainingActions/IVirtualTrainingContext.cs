/*
 * COM-visible contract exposing one read-only string property, VirtualSessionLink.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
    [ComVisible(true)]
    public interface IVirtualTrainingContext
    {
        string VirtualSessionLink { get; }
    }
}
