using log4net;
using System;
using System.Linq;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.TrainingTitleActions
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleActionUserReservation
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(TrainingTitleActionUserReservation));
        private readonly TrainingTitleActionContext _trainingTitleActionContext;
        private readonly ITrainingTitleActionRegistrar _registrar;
        private const string LEARNER_NOTIFICATION_CODEKEY = "Learner.Trainings.Main.User.Command.RESERVATION.LearnerNotification";
        private const string ADMIN_NOTIFICATION_CODEKEY = "Learner.Trainings.Main.User.Command.RESERVATION.AdminNotification";
        public TrainingTitleActionUserReservation(TrainingTitleActionContext trainingTitleActionContext, ITrainingTitleActionRegistrar registrar)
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
        
        private void SendMailsOnReservation(string codeKey, string trainingTitle, string tag, AppUser appUser)
        {
            TrainingTitleNotificationContext notificationContext = null;
            
            if (codeKey.Equals(LEARNER_NOTIFICATION_CODEKEY))
                notificationContext = new TrainingTitleNotificationContext(trainingTitle, tag, _trainingTitleActionContext.TrainingTitleId,
                    appUser.Mandator.Id, appUser.Mandator.SystemUser.UserId, null);
            else
                notificationContext = new TrainingTitleNotificationContext(trainingTitle, tag, _trainingTitleActionContext.TrainingTitleId,
                    appUser.Mandator.Id, appUser.Mandator.SystemUser.UserId, Database.GetDatabaseTime());

            notificationContext.AffectedUserDetails = new UserBasicDetails()
            {
                UserId = appUser.UserId,
                FirstName = appUser.Firstname,
                LastName = appUser.Lastname,
                BusinessEmail = appUser.Email,
                LanguageId = appUser.LanguageId,
                Logon = appUser.UserName
            };

            var placeholderCombiner = new MessagePlaceholderCombiner<ITrainingTitleNotificationContext>(notificationContext,
                new TrainingTitleNotificationMailFactory(), new ActionExecutingUser());
            CoordinatedMailSender mailSender =
                new CoordinatedMailSender(codeKey, notificationContext, placeholderCombiner);

            MailRecipient recipient = new MailRecipient() { LanguageId = appUser.LanguageId };

            mailSender.SendEmail(recipient, null, appUser.UserId);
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
            if (_registrar.RegisterAction(_trainingTitleActionContext.UserIds, _trainingTitleActionContext.TrainingTitleId))
            {
                var appUser = AppUser.Get(_trainingTitleActionContext.UserIds.FirstOrDefault(), false);
                var trainingTitleRow = BOTraining.SelectTitle(_trainingTitleActionContext.TrainingTitleId, null);
                var trainingTitle = trainingTitleRow["titleForLearners"].ToString();
                var tag = trainingTitleRow["tag"].ToString();
                SendMailsOnReservation(LEARNER_NOTIFICATION_CODEKEY, trainingTitle, tag, appUser);
                SendMailsOnReservation(ADMIN_NOTIFICATION_CODEKEY, trainingTitle, tag, appUser);
            }
            else
            {
                return Result.Fail<TrainingTitleActionResult>("Reservation could not be registered.");
            }

            return Result.Ok(new TrainingTitleActionResult());
        }
    }
}
