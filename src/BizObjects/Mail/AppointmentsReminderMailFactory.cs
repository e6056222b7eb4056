/*
 * Builds the placeholder fillers for appointment reminder mails. General fillers come from the
 * reminder context and personalised ones from its resource lookup. Each candidate list is passed
 * with the template's placeholder names to BOMail.FindMatchingFillers, and that call's result is
 * what the caller receives.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;
using Veldabex.BizObjects.ItemBooking;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class AppointmentsReminderMailFactory : IPlaceholderFillerInitialiser<IAppointmentsReminderContext>
    {
        #region IPlaceholderFillerInitialiser<IAppointmentsReminderContext> Members

        /// <summary>
        /// One candidate filler is built from the whole context; the caller gets whatever
        /// FindMatchingFillers returns for this list.
        /// </summary>
        public System.Collections.Generic.List<Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFiller> InitialiseFillers(System.Collections.Generic.List<string> templatePlaceholders, BizObjects.Mail.ContextData.IAppointmentsReminderContext context, IActionExecutingUser executingUser)
        {
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new AppointmentsReminderPlacholderFiller(context) };

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion

        #region IPlaceholderFillerInitialiser<IAppointmentsReminderContext> Members


        /// <summary>
        /// The salutation and signature filler is built from the context's ResourceLookup rather
        /// than from the context itself.
        /// </summary>
        public System.Collections.Generic.List<Veldabex.BizObjects.Mail.Placeholders.IPlaceholderFiller> InitialisePersonalisedFillers(System.Collections.Generic.List<string> templatePlaceholders, BizObjects.Mail.ContextData.IAppointmentsReminderContext context)
        {
            List<IPlaceholderFiller> fillers = new List<IPlaceholderFiller>() { 
                new SalutationSignaturePlaceholderFiller(context.ResourceLookup) };

            return BOMail.FindMatchingFillers(templatePlaceholders, fillers);
        }

        #endregion
    }
}
