using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
    /// <summary>
    /// All parameters after noCreditpoints are optional and default to null. Per its parameter
    /// note, organisationUnitId must be given for an initial assignment.
    /// virtualClassroomSessionCodes maps int keys to session code strings. The returned Guid is the
    /// id of the executed action.
    /// </summary>
    [ComVisible(true)]
    public interface ITrainingActionRegistrar
    {
        /// <summary>
        /// Executes a training action and returns its id.
        /// </summary>
        /// <remarks>
        /// Registers the specified <paramref name="userId"/> for the provided
        /// <paramref name="actionType"/> and <paramref name="itemId"/>.
        /// </remarks>
        /// <param name="userId">Id of the user to register.</param>
        /// <param name="operatingUserId">Id of the operator user; used for custom resolution of recipient for the default to check on the operating user's roles and manager's roles made by the operating user's manager involved.</param>
        /// <param name="noCreditpoints">If set to <c>true</c> then no credit points can be associated with the executed action.</param>
        /// <param name="reason">Participation reason of the user.</param>
        /// <param name="expectations">Expectations of the user regarding the action.</param>
        /// <param name="organisationUnitId">mandatory for an initial assignment</param>
        /// <returns>The id of the executed action.</returns>
        Guid RegisterAction(int userId,
          int operatingUserId,
          BOTrainingAction.ActionType actionType,
          Guid itemId,
          bool noCreditpoints,
          string reason = null,
          string expectations = null,
          Dictionary<int, string> virtualClassroomSessionCodes = null,
          Guid? organisationUnitId = null,
          BOTraining.HybridParticipation? hybridParticipation = null,
          int? educationTime = null);
    }
}
