/*
 * Booking context for a curriculum module. Alongside the common item booking data, it carries one
 * training action context per training event and an optional booking date. The training list is a
 * public, mutable field that the curriculum booking and cancel actions iterate over, and the
 * booking date cannot change after construction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.ItemBooking.Context
{
    [ComVisible(true)]
    public class CurriculumBookingContext : ItemBookingContext, IExtendedCurriculumBookingContext
    {
        public List<TrainingActionContext> TrainingContexts;
        private DateTime? _bookingDate;

        public CurriculumBookingContext(
            List<TrainingActionContext> trainingContexts, int userId, int mailLanguageId, Guid itemId,
            BookingState userBookingState, Guid mandatorId,
            int executingUserId, string executingUserLogon, string reason = "", int? alternateManagerId = null, DateTime? bookingDate = null)
            : base(userId, mailLanguageId, itemId, userBookingState, mandatorId, executingUserId, executingUserLogon, reason, alternateManagerId)
        {
            TrainingContexts = trainingContexts;
            _bookingDate = bookingDate;
        }

        public DateTime? BookingDate
        {
            get { return _bookingDate; }
        }
    }
}
