using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionRegistrar : ITrainingTitleActionRegistrar
    {
        public bool RegisterAction(List<int> userIds, Guid itemId)
        {
            return BOTrainingAction.TrainingTitleReservation(userIds, itemId);
        }

        public bool CancelRegistrationAction(List<int> userIds, Guid itemId)
        {
            return BOTrainingAction.TrainingTitleCancelReservation(userIds, itemId);
        }
    }
}
