/*
 * Registers or cancels a list of user ids against one item id, each call returning a bool outcome.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [ComVisible(true)]
    public interface ITrainingTitleActionRegistrar
    {
        bool RegisterAction(List<int> userIds, Guid itemId);
        bool CancelRegistrationAction(List<int> userIds, Guid itemId);
    }
}
