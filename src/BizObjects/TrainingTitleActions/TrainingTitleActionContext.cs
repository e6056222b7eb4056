using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionContext
    {
        private List<int> _userIds;
        private Guid _trainingTitleId;

        public List<int> UserIds { get { return _userIds; } }
        public Guid TrainingTitleId { get { return _trainingTitleId; } }

        public TrainingTitleActionContext(int userId, Guid trainingTitleId)
        {
            _userIds = new List<int>() {userId};
            _trainingTitleId = trainingTitleId;
        }

        public TrainingTitleActionContext(List<int> userIds, Guid trainingTitleId)
        {
            _userIds = userIds;
            _trainingTitleId = trainingTitleId;
        }
    }
}
