using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core;

namespace Veldabex.BizObjects.WaitingListAdvancement
{
	/// <summary>
	/// Moves users from the waiting list of a training onto its seats when seats become free
	/// (more seats, a cancelled booking, a deleted user, a changed organisational structure).
	/// Only trainings whose waiting list is advanced automatically are touched; the users are booked in the order of the list,
	/// each one only if a seat is free for them.
	/// </summary>
	[ComVisible(true)]
	public static class WaitingListAdvancementBooking
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(WaitingListAdvancementBooking));

		/// <summary>
		/// Books the users on the waiting list of a training onto the free seats.
		/// </summary>
		/// <param name="trainingId">the training</param>
		/// <param name="reason">why seats became free (logged and stored as the reason of the booking)</param>
		/// <param name="mandatorId">the mandator the seats are counted for</param>
		/// <param name="organisationUnitId">only the waiting users of this organisational unit's subtree; all if null</param>
		public static Result ExecuteForNewSeats(Guid trainingId, string reason, Guid mandatorId, Guid? organisationUnitId = null)
		{
			log.InfoFormat("Waiting list advancement for training '{0}': {1}", trainingId, reason);

			Result<TrainingActionContextData> trainingDataResult = BOTraining.GetTrainingDataForActionContext(trainingId);
			if (trainingDataResult.Failure || trainingDataResult.Value == null)
			{
				return Result.Fail("Training data of training '{0}' could not be read.", trainingId);
			}

			TrainingActionContextData trainingData = trainingDataResult.Value;
			if (!trainingData.IsWaitingListAutomaticallyAdvanced || trainingData.IsClosed || trainingData.IsCancelled)
			{
				return Result.Ok();
			}

			Result<List<TrainingUsersOnWaitList>> waitingUsersResult = BOTraining.GetUsersOnWaitlist(trainingId, organisationUnitId);
			if (waitingUsersResult.Failure)
			{
				return Result.Fail(waitingUsersResult.Error);
			}

			Mandator mandator = BOMandator.GetMandator(mandatorId);
			ITrainingActionRegistrar registrar = new TrainingActionRegistrar();
			IMailSenderFactory<ITrainingActionContext> mailSenderFactory = new TrainingMailFactory();
			string waitingStatus = BOTraining.BookingStatus.S27_IS_WAITING.ToString();

			foreach (TrainingUsersOnWaitList waitingUser in waitingUsersResult.Value)
			{
				Result<List<TrainingActionUserStatus>> userStatusResult = BOTraining.GetUsersForTrainingForValidation(trainingId, new List<int> { waitingUser.UserId }, mandator.TrainingsMultiMandator);
				if (userStatusResult.Failure || userStatusResult.Value == null || userStatusResult.Value.Count == 0)
				{
					log.WarnFormat("Waiting list advancement for training '{0}': status of user {1} could not be read.", trainingId, waitingUser.UserId);
					continue;
				}

				TrainingActionUserStatus userStatus = userStatusResult.Value.First();
				if (userStatus.StatusCode != waitingStatus)
				{
					continue;
				}

				DataTable userTable = TrainingActionHelper.ConvertToDataTable(userStatusResult.Value);

				// the seats are checked for each user: a seat may be free for the organisational unit of one user and not of another
				Result<List<BOUserItemBookings.ParticipantsLimitInfo>> seatsResult = BOTrainingAction.CheckAvailableSeats(mandatorId, trainingId, userTable, false);
				if (seatsResult.Failure || !string.IsNullOrEmpty(seatsResult.Warning))
				{
					continue;
				}

				Guid actionId = registrar.RegisterAction(userStatus.UserId, userStatus.UserId, BOTrainingAction.ActionType.BOOK, trainingId, false,
					reason, null, null, userStatus.BookingOrganisationUnitId);
				if (actionId == Guid.Empty)
				{
					log.ErrorFormat("Waiting list advancement for training '{0}': user {1} could not be booked.", trainingId, userStatus.UserId);
					continue;
				}

				log.InfoFormat("Waiting list advancement for training '{0}': user {1} booked.", trainingId, userStatus.UserId);

				try
				{
					var context = new TrainingActionContext(trainingId, () => userTable, userStatus.UserId, userStatus.Logon, mandatorId, trainingData, trainingId: trainingId);
					context.Reason = reason;
					MailRecipient recipient = context.SelectedUsers.Single();

					mailSenderFactory.GetMailSender("Learner.Trainings.Main.Command.BOOK", context).SendEmail(recipient, null, recipient.UserId);
					mailSenderFactory.GetMailSender("Learner.Trainings.Main.User.Command.BOOK", context).SendEmail(recipient, null, recipient.UserId);
				}
				catch (Exception ex)
				{
					log.Error($"Waiting list advancement for training '{trainingId}': the booking mails to user {userStatus.UserId} could not be sent.", ex);
				}
			}

			return Result.Ok();
		}

		/// <summary>
		/// After a user was deleted: books waiting users onto the seats the user held in trainings to come.
		/// </summary>
		/// <param name="userId">the deleted user</param>
		/// <param name="mandatorId">the mandator the seats are counted for</param>
		public static Result ExecuteForDeletedUser(int userId, Guid mandatorId)
		{
			Result<List<UserTrainingStatus>> statusesResult = BOTraining.GetUserTrainingStatusesInTheFuture(userId);
			if (statusesResult.Failure)
			{
				return Result.Fail(statusesResult.Error);
			}

			string bookableStatus = BOTraining.BookingStatus.S20_BOOKABLE.ToString();
			List<Guid> trainingIds = statusesResult.Value
				.Where(s => s.StatusCode != bookableStatus)
				.Select(s => s.Training_id)
				.Distinct()
				.ToList();

			List<string> errors = new List<string>();
			foreach (Guid trainingId in trainingIds)
			{
				Result result = ExecuteForNewSeats(trainingId, $"user {userId} deleted", mandatorId);
				if (result.Failure)
				{
					errors.Add(result.Error);
				}
			}

			return errors.Count == 0 ? Result.Ok() : Result.Fail(string.Join(Environment.NewLine, errors));
		}
	}
}
