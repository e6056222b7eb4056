/*
 * Builds the placeholder fillers for self-registration mails. The general list has a single
 * candidate, a SelfRegistrationPlaceholderFiller over the whole context. The personalised list
 * pairs salutation and signature with PersonalizedLogonDataPlaceholderFiller, and both lists are
 * narrowed by BOMail.FindMatchingFillers to the template's placeholder names.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class SelfRegistrationMailFactory : IPlaceholderFillerInitialiser<ISelfRegistrationContext>
    {
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ISelfRegistrationContext context, IActionExecutingUser executingUser)
        {
            var allFillers = new List<IPlaceholderFiller>
                             {
                                 new SelfRegistrationPlaceholderFiller(context)
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ISelfRegistrationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                              {
                                  new SalutationSignaturePlaceholderFiller((id, name) => context.ResourceLookup(id, name)),
                                  new PersonalizedLogonDataPlaceholderFiller((id, name) => context.ResourceLookup(id, name))
                              });
        }
    }
}
