/*
 * Supplies placeholder fillers for training-title notification mails through explicit interface
 * methods, so they are reachable only via
 * IPlaceholderFillerInitialiser<ITrainingTitleNotificationContext>. The shared pass uses the
 * notification filler with an optional custom placeholder, and the personalised pass uses the
 * salutation/signature and personalised-data fillers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail {
    [ComVisible(true)]
    public class TrainingTitleNotificationMailFactory : IPlaceholderFillerInitialiser<ITrainingTitleNotificationContext> {
        private KeyValuePair<string, string>? _customPlaceholder;
        private bool _sendToManyReceivers;
        private readonly bool _forceOverridingPersonalizedData;

        /// <summary>
        /// A plain new TrainingTitleNotificationMailFactory() binds to this constructor rather than
        /// the optional-parameter one. It leaves the custom placeholder null and both flags false,
        /// whereas the other constructor defaults the override flag to true.
        /// </summary>
        public TrainingTitleNotificationMailFactory() {
        }

        public TrainingTitleNotificationMailFactory(KeyValuePair<string, string>? customPlaceholder = null, bool sendToManyReceivers = false, bool forceOverridingPersonalizedData = true) {
            _customPlaceholder = customPlaceholder;
            _sendToManyReceivers = sendToManyReceivers;
            _forceOverridingPersonalizedData = forceOverridingPersonalizedData;
        }

        List<IPlaceholderFiller> IPlaceholderFillerInitialiser<ITrainingTitleNotificationContext>.InitialiseFillers(List<string> templatePlaceholders, ITrainingTitleNotificationContext context, IActionExecutingUser executingUser) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>{
                new TrainingTitleNotificationPlaceholderFiller(context, _customPlaceholder),
            });
        }

        /// <summary>
        /// The personalised-data filler receives the negation of the many-receivers flag, so it
        /// gets false when sending to many receivers and true otherwise.
        /// </summary>
        List<IPlaceholderFiller> IPlaceholderFillerInitialiser<ITrainingTitleNotificationContext>.InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingTitleNotificationContext context) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> {
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup), new PersonalisedDataPlaceholderFiller(context.ResourceLookup, !_sendToManyReceivers, _forceOverridingPersonalizedData),
            });
        }
    }
}
