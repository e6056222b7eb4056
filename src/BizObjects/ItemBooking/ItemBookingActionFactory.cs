/*
 * Builds booking contexts and booking action objects for one executing user, giving every action
 * the same registrar. Callers first call CreateBookingContext, which stamps the executing user's
 * id and logon onto the context. They then pass that context, with an action type, to CreateAction
 * to get the matching action. The short constructor creates a default registrar and executing-user
 * object and leaves MailSenderFactory unset. The long constructor takes all of these
 * collaborators, so callers can substitute them.
 */
using System;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.Core.Interfaces;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using Veldabex.BizObjects.ItemBooking.Actions;
using Veldabex.BizObjects.ItemBooking.Context;
using Action = System.Action;

namespace Veldabex.BizObjects.ItemBooking
{
	[ComVisible(true)]
	public class ItemBookingActionFactory : IItemBookingActionFactory
	{
		/// <summary>
		/// Supplies the user id and logon copied into every context built here, so it must be
		/// non-null before CreateBookingContext runs.
		/// </summary>
		public Core.Interfaces.IAppUser ExecutingUser { get; private set; }
		public IItemBookingActionRegistrar BookingRegistrar { get; private set; }
		public IActionExecutingUser ItemActionExecutingUser { get; private set; }
		public IMailSenderFactory<Veldabex.BizObjects.ItemBooking.Actions.IItemActionContext> MailSenderFactory { get; set; }

		public ItemBookingActionFactory(Core.Interfaces.IAppUser executingUser)
		{
			this.ExecutingUser = executingUser;
			// MailSenderFactory is not assigned on this path and stays null unless it is set
			// through its public setter.
			BookingRegistrar = new ItemBookingActionRegistrar();
			ItemActionExecutingUser = new ActionExecutingUser();
		}

		public ItemBookingActionFactory(Core.Interfaces.IAppUser executingUser, IActionExecutingUser itemActionExecutingUser, IItemBookingActionRegistrar itemBookingRegistrar, IMailSenderFactory<IItemActionContext> mailSenderFactory)
		{
			this.ExecutingUser = executingUser;
			BookingRegistrar = itemBookingRegistrar;
			ItemActionExecutingUser = itemActionExecutingUser;
			MailSenderFactory = mailSenderFactory;
		}

		public IItemBookingContext CreateBookingContext(
			int userId,
			int userLanguageId,
			Guid itemId,
			BookingState state,
			Guid mandatorId,
			string reason = null,
			string expectations = null,
			BOTraining.OvernightOption overnightOption = BOTraining.OvernightOption.NotSpecified,
			Guid? organisationUnitId = null,
			int? alternateManagerId = null)
		{
			// The context receives userId, language, item, state, mandator, reason and
			// alternateManagerId, with the executing user's id and logon taken from ExecutingUser.
			// A null reason arrives as null rather than as the constructor's empty-string default.
			return new ItemBookingContext(userId, userLanguageId, itemId, state, mandatorId, ExecutingUser.UserId, ExecutingUser.LogonName, reason, alternateManagerId);
		}

		public IItemBookingActionBase CreateAction(IItemBookingContext bookingContext, BOUserItemBookings.ActionType actionType)
		{
			switch (actionType)
			{
				case BOUserItemBookings.ActionType.APPROVE:
					return new ItemBookingApproveAction(bookingContext, BookingRegistrar);
				case BOUserItemBookings.ActionType.DENY:
					// Deny and request actions both receive ItemType.Unknown as their item type.
					return new ItemBookingDenyAction(bookingContext, BookingRegistrar, ItemType.Unknown);
				case BOUserItemBookings.ActionType.REMOVE:
					return new ItemBookingRemoveAction(bookingContext, BookingRegistrar);
				case BOUserItemBookings.ActionType.REQUEST:
					return new ItemBookingRequestAction(bookingContext, BookingRegistrar, ItemType.Unknown);
				case BOUserItemBookings.ActionType.DIRECT_ASSIGNMENT:
					return new ItemBookingDirectAction(bookingContext, BookingRegistrar);
				case BOUserItemBookings.ActionType.CANCEL:
					return new ItemBookingCancelAction(bookingContext, BookingRegistrar);
				case BOUserItemBookings.ActionType.CURRICULUM_BOOKING:
					// Curriculum booking and curriculum restart need the extended curriculum
					// context; any other context type raises ArgumentException instead of building
					// the action.
					if (bookingContext is IExtendedCurriculumBookingContext)
					{
						return new CurriculumBookingDirectAction(bookingContext as IExtendedCurriculumBookingContext, BookingRegistrar);
					}
					throw new System.ArgumentException("The booking context does not implement IExtendedCurriculumBookingContext");
				case BOUserItemBookings.ActionType.CURRICULUM_CANCEL_BOOKING:
					return new CurriculumCancelBookingAction(bookingContext, BookingRegistrar);
				case BOUserItemBookings.ActionType.CURRICULUM_RESTART_BOOKING:
					if (bookingContext is IExtendedCurriculumBookingContext)
					{
						return new CurriculumRestartBookingAction(bookingContext as IExtendedCurriculumBookingContext, BookingRegistrar);
					}
					throw new System.ArgumentException("The booking context does not implement IExtendedCurriculumBookingContext");
				// Any action type without a case here raises NotImplementedException.
				default:
					throw new System.NotImplementedException();
			}
		}
	}
}
