/*
 * Builds the placeholder fillers for training-event mails. One method supplies the shared fillers
 * for hotel, training model, location and room data. The other supplies the salutation/signature
 * and personalised-data fillers. In both, the candidate list and the template's placeholder keys
 * go to BOMail.FindMatchingFillers, whose result is returned.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail {
    [ComVisible(true)]
    public class TrainingEventMailFactory : IPlaceholderFillerInitialiser<ITrainingModelContext> {
        /// <summary>
        /// Passed as the third argument of the personalised-data filler; defaults to true.
        /// </summary>
        private readonly bool _forceOverridingPersonalizedData;

        public TrainingEventMailFactory(bool forceOverridingPersonalizedData = true) {
            _forceOverridingPersonalizedData = forceOverridingPersonalizedData;
        }

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingModelContext context, IActionExecutingUser executingUser) {
            // The hotel and location fillers get the affected user ID, or the executing user ID
            // when that is null. The location ID is null when the training model or its FullData
            // is null; otherwise it is the trainingLocation_id entry read through
            // CommonHelper.GetGuidNullable.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>{
                new TrainingEventHotelPlaceholderFiller(context.AffectedUserId != null? context.AffectedUserId : context.ExecutingUserId, context.TrainingModel.Id, context.Preconditions),
                new TrainingModelPlaceholderFiller(context, new ActionExecutingUser()),
                new TrainingLocationPlaceholderFiller(context.TrainingModel?.FullData == null? null : CommonHelper.GetGuidNullable(context.TrainingModel?.FullData["trainingLocation_id"]),context.AffectedUserId != null? context.AffectedUserId : context.ExecutingUserId),
                new TrainingRoomPlaceholderFiller(context),
            });
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingModelContext context) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup), new PersonalisedDataPlaceholderFiller(context.ResourceLookup, true, _forceOverridingPersonalizedData)
            });
        }
    }
}
