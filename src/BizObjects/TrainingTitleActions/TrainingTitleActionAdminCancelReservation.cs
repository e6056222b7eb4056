using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Veldabex.Core;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionAdminCancelReservation
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(TrainingTitleActionAdminCancelReservation));
        private readonly Dictionary<Guid,List<int>> _trainingTitlesUsers;
        private readonly ITrainingTitleActionRegistrar _registrar;

        public TrainingTitleActionAdminCancelReservation(Dictionary<Guid,List<int>> trainingTitlesUsers, ITrainingTitleActionRegistrar registrar)
        {
            _trainingTitlesUsers = trainingTitlesUsers;
            _registrar = registrar;
        }

        public bool CanExecute
        {
            get
            {
                return _trainingTitlesUsers.Count > 0 && _trainingTitlesUsers[_trainingTitlesUsers.Keys.FirstOrDefault()].Count > 0;
            }
        }

        public Result<TrainingTitleActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<TrainingTitleActionResult>("Action is not available currently.");
            }

            bool complete = true;
            foreach (Guid trainingTitleId in _trainingTitlesUsers.Keys)
            {
                complete &= _registrar.CancelRegistrationAction(_trainingTitlesUsers[trainingTitleId], trainingTitleId);
            }
            if (!complete)
            {
                return Result.Fail<TrainingTitleActionResult>("Training title admin cancel reservation failed.");
            }

            return Result.Ok(new TrainingTitleActionResult());
        }
    }
}
