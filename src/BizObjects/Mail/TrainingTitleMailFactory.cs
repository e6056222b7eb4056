/*
 * Supplies placeholder fillers for training-title mails. The shared pass gets a single
 * training-title model filler. The personalised pass gets only the personalised-data filler, with
 * both of its flags true and no salutation/signature filler. Each list is handed with the
 * template's keys to BOMail.FindMatchingFillers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail {
    using Veldabex.BizObjects.Mail;

    [ComVisible(true)]
    public class TrainingTitleMailFactory : IPlaceholderFillerInitialiser<ITrainingTitleContext> {
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingTitleContext context, IActionExecutingUser executingUser) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>{
                new TrainingTitleModelPlaceholderFiller(context, new ActionExecutingUser())
            });
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingTitleContext context) {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller> {
                new PersonalisedDataPlaceholderFiller(context.ResourceLookup, true, true)
            });
        }
    }
}
