using System;
using System.Collections.Generic;
using Veldabex.BizObjects;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.ItemBooking.Actions;
using Veldabex.BizObjects.ItemBooking.Context;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.Enums;
using Xunit;
using ActionType = Veldabex.BizObjects.BOUserItemBookings.ActionType;

namespace Veldabex.Tests
{
    public class ItemBookingActionFactoryTests
    {
        private static readonly ItemBookingActionFactory Factory = new ItemBookingActionFactory(null);

        private static readonly ItemBookingContext Plain =
            new ItemBookingContext(1, 1031, Guid.NewGuid(), BookingState.Requested, Guid.NewGuid(), 2, "firma\\admin");

        private static readonly CurriculumBookingContext Curriculum =
            new CurriculumBookingContext(new List<TrainingActionContext>(), 1, 1031, Guid.NewGuid(), BookingState.None, Guid.NewGuid(), 2, "firma\\admin");

        [Theory]
        [InlineData(ActionType.APPROVE, typeof(ItemBookingApproveAction), false)]
        [InlineData(ActionType.DENY, typeof(ItemBookingDenyAction), false)]
        [InlineData(ActionType.REMOVE, typeof(ItemBookingRemoveAction), false)]
        [InlineData(ActionType.REQUEST, typeof(ItemBookingRequestAction), false)]
        [InlineData(ActionType.DIRECT_ASSIGNMENT, typeof(ItemBookingDirectAction), false)]
        [InlineData(ActionType.CANCEL, typeof(ItemBookingCancelAction), false)]
        [InlineData(ActionType.CURRICULUM_BOOKING, typeof(CurriculumBookingDirectAction), true)]
        [InlineData(ActionType.CURRICULUM_CANCEL_BOOKING, typeof(CurriculumCancelBookingAction), false)]
        [InlineData(ActionType.CURRICULUM_RESTART_BOOKING, typeof(CurriculumRestartBookingAction), true)]
        public void HandsOutTheActionOfEachType(ActionType type, Type expected, bool curriculum)
        {
            var action = Factory.CreateAction(curriculum ? Curriculum : (IItemBookingContext)Plain, type);

            Assert.Equal(expected, action.GetType());
            Assert.Equal(type, action.ActionType);
        }

        [Fact]
        public void FailsForACurriculumActionWithoutACurriculumContextAndForAnUnknownType()
        {
            Assert.Throws<ArgumentException>(() => Factory.CreateAction(Plain, ActionType.CURRICULUM_BOOKING));
            Assert.Throws<ArgumentException>(() => Factory.CreateAction(Plain, ActionType.CURRICULUM_RESTART_BOOKING));
            Assert.Throws<NotImplementedException>(() => Factory.CreateAction(Plain, (ActionType)999));
        }
    }
}
