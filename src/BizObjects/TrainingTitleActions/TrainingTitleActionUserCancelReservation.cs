using log4net;
using Veldabex.Core;
using System;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionUserCancelReservation
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(TrainingTitleActionUserCancelReservation));
        private readonly TrainingTitleActionContext _trainingTitleActionContext;
        private readonly ITrainingTitleActionRegistrar _registrar;

        public TrainingTitleActionUserCancelReservation(TrainingTitleActionContext trainingTitleActionContext, ITrainingTitleActionRegistrar registrar)
        {
            _trainingTitleActionContext = trainingTitleActionContext;
            _registrar = registrar;
        }

        public bool CanExecute
        {
            get
            {
                return _trainingTitleActionContext.UserIds.Count > 0 && _trainingTitleActionContext.TrainingTitleId != Guid.Empty;
            }
        }

        public Result<TrainingTitleActionResult> Execute()
        {
            if (!CanExecute)
            {
                return Result.Fail<TrainingTitleActionResult>("Action is not available currently.");
            }

            if (_trainingTitleActionContext.TrainingTitleId == Guid.Empty)
            {
                return Result.Fail<TrainingTitleActionResult>("Training title ID in context is empty.");
            }
            if (!_registrar.CancelRegistrationAction(_trainingTitleActionContext.UserIds, _trainingTitleActionContext.TrainingTitleId))
            {
                return Result.Fail<TrainingTitleActionResult>("Training title cancel reservation failed.");
            }

            return Result.Ok(new TrainingTitleActionResult());
        }
    }
}
