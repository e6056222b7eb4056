/*
 * Forwards a registration to BOTrainingAction.RegisterTrainingAction and returns the Guid it
 * produces. The registrar reorders the arguments so that noCreditpoints comes after reason and
 * expectations; the other arguments keep their order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
	[Serializable]
	[ComVisible(true)]
	public class TrainingActionRegistrar : ITrainingActionRegistrar
	{
		public Guid RegisterAction(int userId, int operatingUserid,
			BOTrainingAction.ActionType actionType, Guid itemId, bool noCreditpoints, string reason = null, string expectations = null,
			Dictionary<int, string> virtualClassroomSessionCodes = null, Guid? organisationUnitId = null, BOTraining.HybridParticipation? hybridParticipation = null, int? educationTime = null)
		{
			return BOTrainingAction.RegisterTrainingAction(userId, operatingUserid, actionType, itemId, reason, expectations, noCreditpoints, virtualClassroomSessionCodes, organisationUnitId, hybridParticipation, educationTime);
		}
	}
}
