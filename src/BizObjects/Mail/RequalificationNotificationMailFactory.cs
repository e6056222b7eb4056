/*
 * Builds the placeholder fillers for requalification notification mails from an
 * IRequalificationNotificationContext. The general list pairs the requalification filler, which
 * takes the whole context, with a mandator-name filler given the MandatorName property. The
 * personalised list resolves texts through context.ResourceLookup. Both lists are narrowed by
 * BOMail.FindMatchingFillers to the template's placeholder names.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class RequalificationNotificationMailFactory : IPlaceholderFillerInitialiser<IRequalificationNotificationContext>
    {
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, IRequalificationNotificationContext context, IActionExecutingUser executingUser)
        {
            var allFillers = new List<IPlaceholderFiller>
                             {
                                 new RequalificationNotificationPlaceholderFiller(context),
                                 new MandatorNamePlaceholderFiller(context.MandatorName)
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, IRequalificationNotificationContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                              {
                                  new SalutationSignaturePlaceholderFiller((id, name) => context.ResourceLookup(id, name)),
                                  new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), affectedUserOverridesSameData:true, overridesBlanks:true)
                              });
        }
    }
}
