/*
 * Books an item directly, without any state check. It creates the direct assignment first. It then
 * tries to mail the learner with the learner template and the educator template, and records
 * Booked as the request and as the booking status with the learner as the executing user. Mail
 * errors are logged and swallowed, so they never change the result.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail;
using Veldabex.Core;
using Veldabex.Core.Enums;
using Veldabex.DataAccess;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public class ItemBookingDirectAction : ItemBookingActionBase
	{
		private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IMailSenderFactory<IItemActionContext> _itemActionMailManager;

		public ItemBookingDirectAction(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar)
			: base(bookingContext, registrar)
		{
			this._itemActionMailManager = new ItemMailFactory();
		}

		public override BOUserItemBookings.ActionType ActionType
		{
			get { return BOUserItemBookings.ActionType.DIRECT_ASSIGNMENT; }
		}

		public override bool CanExecute
		{
			// Direct assignment is never blocked by the booking state.
			get { return true; }
		}

		public override Result<ItemBookingActionResult> Execute()
		{
			// If the assignment fails, no mail is sent and nothing is registered.
			bool success = BOUserItemAssignment.CreateDirectAssignment(BookingContext.UserId, BookingContext.ItemId);

			if (success)
			{
				try
				{
					var user = BOUser.SelectByID(BookingContext.UserId);
					var mandator = BOMandator.GetMandator(user.GetColumnValue<Guid>("mandator_id"));

					var actionContext = new ItemActionContext(BookingContext);
					var actionLearnerSender = _itemActionMailManager.GetMailSender("Learner.EduCatalog.Main.User.Command.BOOK", actionContext);
					var actionEducatorSender = _itemActionMailManager.GetMailSender("Learner.EduCatalog.Main.Admin.Command.BOOK", actionContext);
					// Both templates are sent to the learner recipient; with no recipient neither
					// is sent.
					var learnerRecipient = BookingContext.MailRecipient;
					if (learnerRecipient != null)
					{
						actionLearnerSender.SendEmail(learnerRecipient, null, learnerRecipient.UserId);
						actionEducatorSender.SendEmail(learnerRecipient, null, learnerRecipient.UserId);
					}
				}
				catch (Exception ex)
				{
					// Only the message is logged, and execution continues to the registration
					// step.
					_log.Error("Error occured while trying to send an email to learner in ItemBookingDirectAction class.\n" + ex.Message);
				}

				// The single & evaluates both register calls even when the first one fails.
				success &= Registrar.RegisterUserItemRequest(BookingContext, BookingState.Booked, BookingContext.UserId) &
									 Registrar.RegisterUserItemBookingStatus(BookingContext, BookingState.Booked, BookingContext.UserId);

				if (!success)
					return Result.Fail<ItemBookingActionResult>("Can not execute booking action history.");
			}

			if (!success)
			{
				return Result.Fail<ItemBookingActionResult>("Failed to execute item booking direct action.");
			}

			return Result.Ok(new ItemBookingActionResult());
		}
	}
}
