/*
 * Builds the placeholder fillers for mails about a training event, drawing hotel, room, model,
 * confirmation link, mandator, location, virtual session and external link data from an
 * ITrainerNotificationContext. The constructor flag is stored once and affects only the
 * personalised list, where it becomes the overridesBlanks setting of the personal data filler.
 * Every candidate is constructed up front, including its reads of context.TrainingModel, before
 * BOMail.FindMatchingFillers narrows the list. TrainingModel is dereferenced directly, so it must
 * be set before either method is called.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class TrainerNotificationPlaceholderInitialiser : IPlaceholderFillerInitialiser<ITrainerNotificationContext>
    {
        /// <summary>
        /// Set only by the constructor, true unless the caller passes false.
        /// </summary>
        private readonly bool _forceOverridingPersonalizedData;

        public TrainerNotificationPlaceholderInitialiser(bool forceOverridingPersonalizedData = true)
        {
            _forceOverridingPersonalizedData = forceOverridingPersonalizedData;
        }

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainerNotificationContext context, IActionExecutingUser executingUser)
        {
            var allFillers = new List<IPlaceholderFiller> 
                             {
                                 new TrainingEventHotelPlaceholderFiller(context.AffectedUserId ?? context.ExecutingUserId, context.TrainingModel.Id, context.Preconditions),
                                 new TrainingRoomPlaceholderFiller(context),
                                 new TrainingModelPlaceholderFiller(context, new ActionExecutingUser()),
                                 new ConfirmationLinkPlaceholderFiller(context.UrlRoot, context.TrainingId ?? System.Guid.Empty),
                                 new MandatorNamePlaceholderFiller(context.MandatorName()),
                                 new TrainingLocationPlaceholderFiller(
                                        context?.TrainingModel?.FullData == null 
                                            ? (System.Guid?)null 
                                            : context.TrainingModel.FullData["trainingLocation_id"].GetGuidNullable(), 
                                        context.AffectedUserId ?? (int?)context.ExecutingUserId),
                                 new VirtualTrainingPlaceholderFiller(
                                        context.MandatorId,
                                        context.ExecutingUserId,
                                        context.TrainingId ?? System.Guid.Empty,
                                        context.TrainingModel.IsVirtual,
                                        context.VirtualSessionLink),
                                 new TrainingExternalLinkPlaceholderFiller(context.TrainingModel.ExternalLink, context.TrainingModel.ExternalLinkLabel),
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainerNotificationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> 
                              { 
                                  new TrainingTimePlaceholderFiller(context.TrainingModel.StartDate, context.TrainingModel.EndDate, context.TrainingModel.BufferBefore, context.TrainingModel.BufferAfter, (id, name) => context.ResourceLookup(id, name)),
                                  new SalutationSignaturePlaceholderFiller((id, name) => context.ResourceLookup(id, name)),
                                  new PersonalisedDataPlaceholderFiller((id, name) => context.ResourceLookup(id, name), affectedUserOverridesSameData: true, overridesBlanks: _forceOverridingPersonalizedData)
                              });
        }

    }
}
