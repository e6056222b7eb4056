/*
 * Joins the mail context and training identifiers with a seminar string and the training.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface ITrainingTimeContext : ICoordinatedMailContext, ITrainingContext
    {
        string Seminar { get; }

        BOTrainingAction.Training Training { get; }
    }
}
