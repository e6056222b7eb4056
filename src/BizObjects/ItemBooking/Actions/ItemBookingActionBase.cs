/*
 * Base class for item booking actions. It holds the booking context and registrar passed in at
 * construction and exposes them read-only, while subclasses supply ActionType, CanExecute and
 * Execute.
 */
using System.Runtime.InteropServices;
using Veldabex.Core;
using Veldabex.Core.Interfaces;

namespace Veldabex.BizObjects.ItemBooking.Actions
{
	[ComVisible(true)]
	public abstract class ItemBookingActionBase : IItemBookingActionBase
	{
		private readonly IItemBookingContext _bookingContext;
		private readonly IItemBookingActionRegistrar _registrar;

		public abstract BOUserItemBookings.ActionType ActionType { get; }
		public abstract bool CanExecute { get; }
		public abstract Result<ItemBookingActionResult> Execute();

		public IItemBookingContext BookingContext
		{
			get { return _bookingContext; }
		}

		public IItemBookingActionRegistrar Registrar
		{
			get { return _registrar; }
		}

		/// <summary>
		/// Both arguments are stored as given, and subclasses reach them only through the
		/// properties.
		/// </summary>
		public ItemBookingActionBase(IItemBookingContext bookingContext, IItemBookingActionRegistrar registrar)
		{
			this._bookingContext = bookingContext;
			this._registrar = registrar;
		}
	}
}
