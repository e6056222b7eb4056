/*
 * Creates booking contexts and booking actions for training items. One constructor sets up default
 * registrars, an executing-user helper and a training mail factory, while the other takes them as
 * arguments. Both store an optional free-seat count that only the approval action receives. Both
 * context methods pass the item id as the training id. CreateAction maps four action types to
 * concrete actions and throws NotImplementedException for any other.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking.Actions;
using Veldabex.BizObjects.ItemBooking.Context;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.BizObjects.TrainingActions.Actions;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.ItemBooking
{
    [ComVisible(true)]
    public class TrainingBookingActionFactory : IItemBookingActionFactory
    {
        /// <summary>
        /// Optional free-seat count, null when not given; passed unchanged to the approval action
        /// only.
        /// </summary>
        private readonly int? _freeSeats;
        public IAppUser ExecutingUser { get; private set; }
        public IActionExecutingUser TrainingActionExecutingUser { get; private set; }
        public IItemBookingActionRegistrar BookingRegistrar { get; private set; }
        public ITrainingActionRegistrar TrainingActionRegistrar { get; private set; }
        /// <summary>
        /// The only collaborator with a public setter, so it can be replaced after construction.
        /// </summary>
        public IMailSenderFactory<ITrainingActionContext> MailSenderFactory { get; set; }

        public TrainingBookingActionFactory(IAppUser executingUser, int? freeSeats = null)
        {
            ExecutingUser = executingUser;
            TrainingActionExecutingUser = new ActionExecutingUser();
            BookingRegistrar = new ItemBookingActionRegistrar();
            TrainingActionRegistrar = new TrainingActionRegistrar();
            MailSenderFactory = new TrainingMailFactory();
            _freeSeats = freeSeats;
        }

        public TrainingBookingActionFactory(IAppUser executingUser, IActionExecutingUser trainingActionExecutingUser,
            IItemBookingActionRegistrar bookingRegistrar, ITrainingActionRegistrar trainingActionRegistrar,
            IMailSenderFactory<ITrainingActionContext> trainingMailSenderFactory, int? freeSeats = null)
        {
            ExecutingUser = executingUser;
            TrainingActionExecutingUser = trainingActionExecutingUser;
            BookingRegistrar = bookingRegistrar;
            TrainingActionRegistrar = trainingActionRegistrar;
            MailSenderFactory = trainingMailSenderFactory;
            _freeSeats = freeSeats;
        }

        /// <summary>
        /// The context receives this factory's executing user and uses the item id as its
        /// trainingId.
        /// </summary>
        public IItemBookingContext CreateBookingContext(int userId, int userLanguageId, Guid itemId,
            BookingState state, Guid mandatorId, string reason, string expectations,
            BOTraining.OvernightOption overnightOption, Guid? organisationUnitId = null, int? alternateManagerId = null)
        {
            return new TrainingItemBookingContext(
                userId,
                userLanguageId,
                itemId,
                state,
                ExecutingUser,
                reason,
                expectations,
                overnightOption,
                organisationUnitId: organisationUnitId,
                trainingId: itemId,
                alternateManagerId: alternateManagerId);
        }

        /// <summary>
        /// The trainingData argument must not be null, because its OrganizerId is read here. The
        /// training data and mail recipient are passed to the context along with the item id as
        /// trainingId.
        /// </summary>
        public IItemBookingContext CreateBookingContext(int userId, int userLanguageId, Guid itemId,
            BookingState state, string reason, string expectations, BOTraining.OvernightOption overnightOption,
            TrainingActionContextData trainingData, MailRecipient trainingMailRecipient, Guid? organisationUnitId = null, int? alternateManagerId = null)
        {
            return new TrainingItemBookingContext(
                userId,
                userLanguageId,
                itemId,
                state,
                ExecutingUser,
                reason,
                expectations,
                overnightOption,
                trainingData,
                trainingMailRecipient,
                organisationUnitId,
                trainingId: itemId,
                organizerId: trainingData.OrganizerId,
                alternateManagerId: alternateManagerId);
        }

        /// <summary>
        /// APPROVE gets all training collaborators and the free-seat count. DENY and REQUEST are
        /// tagged with ItemType.Training, and REMOVE needs only the registrar. Any other action
        /// type, including the curriculum ones, throws NotImplementedException.
        /// </summary>
        public IItemBookingActionBase CreateAction(IItemBookingContext bookingContext, BOUserItemBookings.ActionType actionType)
        {
            switch (actionType)
            {
                case BOUserItemBookings.ActionType.APPROVE:
                    return new TrainingActionAdminBookingApprovals(bookingContext, BookingRegistrar, TrainingActionRegistrar, TrainingActionExecutingUser, MailSenderFactory, _freeSeats);
                case BOUserItemBookings.ActionType.DENY:
                    return new ItemBookingDenyAction(bookingContext, BookingRegistrar, ItemType.Training);
                case BOUserItemBookings.ActionType.REMOVE:
                    return new ItemBookingRemoveAction(bookingContext, BookingRegistrar);
                case BOUserItemBookings.ActionType.REQUEST:
                    return new ItemBookingRequestAction(bookingContext, BookingRegistrar, ItemType.Training);
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
