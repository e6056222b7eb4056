using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.TrainingActions
{
    /// <summary>
    /// Combines the mail, training and URL root contexts with the requestor's data for one training
    /// action.
    /// </summary>
    [ComVisible(true)]
    public interface ITrainingActionContext :
      ICoordinatedMailContext,
      ITrainingContext,
      IUrlRootContext
    {
        /// <summary>
        /// Gets the executing user logon.
        /// </summary>
        /// <value>
        /// The executing user logon.
        /// </value>
        string ExecutingUserLogon { get; }

        /// <summary>
        /// Gets the reason.
        /// </summary>
        /// <value>
        /// The reason.
        /// </value>
        string Reason { get; }

        /// <summary>
        /// Gets or sets expectations from the requestor
        /// </summary>
        string Expectations { get; }

        TrainingActionContextData TrainingData { get; }

        /// <summary>
        /// Takes a language id, so one context can serve texts in several languages.
        /// </summary>
        string ResourceLookup(int languageId, string resourceKey);

        /// <summary>
        /// The alternate manager Id.
        /// </summary>
        int? AlternateManagerId { get; }
        /// <summary>
        /// Null when no hybrid participation is given.
        /// </summary>
        BOTraining.HybridParticipation? HybridParticipation { get; }
    }
}
