/*
 * Builds the placeholder fillers for training notification mails, using two settings chosen at
 * construction. One is an optional custom placeholder handed to the
 * TrainingNotificationPlaceholderFiller; the other is whether the mail goes to many receivers,
 * which sets one flag of the personal data filler. The parameterless constructor leaves the custom
 * placeholder null and the many-receivers flag false.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Factory that builds placeholder fillers for a mail template of a training notification, e.g. <see cref="ITrainingNotificationContext"/>
    /// </summary>
    [ComVisible(true)]
    public class TrainingNotificationMailFactory : IPlaceholderFillerInitialiser<ITrainingNotificationContext>
    {
        public TrainingNotificationMailFactory()
        {
        }

        /// <summary>
        /// customPlaceholder is a nullable KeyValuePair, so callers can pass null while still
        /// setting sendToManyReceivers.
        /// </summary>
        public TrainingNotificationMailFactory(KeyValuePair<string, string>? customPlaceholder, bool sendToManyReceivers = false)
        {
            _customPlaceholder = customPlaceholder;
            _sendToManyReceivers = sendToManyReceivers;
        }

        private System.Collections.Generic.KeyValuePair<string, string> ? _customPlaceholder;

        /// <summary>
        /// Not readonly, but written only by the constructor.
        /// </summary>
        private bool _sendToManyReceivers;

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingNotificationContext context, IActionExecutingUser executingUser)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                                                                     {
                                                                         new TrainingNotificationPlaceholderFiller(context, _customPlaceholder)
                                                                     });
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingNotificationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                                                                    {
                                                                        new SalutationSignaturePlaceholderFiller((id, name)=>context.ResourceLookup(id,name)),
                                                                        new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), !_sendToManyReceivers,overridesBlanks:true)
                                                                    });
        }
    }
}
