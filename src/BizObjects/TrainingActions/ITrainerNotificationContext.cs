using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.TrainingActions
{
    /// <summary>
    /// Model context for notifying trainers about registering action within their center.
    /// Two models use this context: <see cref="BOTrainingTitle"/> and <see cref="BOVirtualTraining"/>
    /// </summary>
    [ComVisible(true)]
    public interface ITrainerNotificationContext :
      ITrainingModelContext,
      ICoordinatedMailContext,
      ITrainingContext,
      IUrlRootContext,
      IVirtualTrainingContext
    {
        /// <summary>
        /// This is a method rather than a property, unlike UrlRoot and VirtualSessionLink from the
        /// inherited contexts.
        /// </summary>
        string MandatorName();
    }
}
