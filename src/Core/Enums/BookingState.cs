using System.ComponentModel;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Model state of bookings.
    /// </summary>
    public enum BookingState
    {
        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("")]
        None,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("Requested")]
        Requested,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("Denied")]
        Denied,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("Approved")]
        Approved,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("Cancelled")]
        Removed,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("Booked")]
        Booked,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("BookedWithApproval")]
        BookedWithApproval,

        /// <summary>
        /// Model state of bookings.
        /// </summary>
        [Description("BookingCancelled")]
        BookingCancelled
    }
}
