/*
 * Supplies the placeholder fillers for registration mails and, unlike the other factories here,
 * also builds the sender that uses them. GetMailSender wraps the template name and context in a
 * CoordinatedMailSender and hands this factory to its MessagePlaceholderCombiner as the
 * initialiser. Each Initialise method builds its full candidate list and passes it, with the
 * template's placeholder names, to BOMail.FindMatchingFillers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// This factory provides a mail sender and placeholder initializers to process mail templates for a special
    /// registration action, e.g. <see cref="RegistrationMailContext"/> (has special handling for registration password).
    /// </summary>
    [ComVisible(true)]
    public class RegistrationMailFactory : IPlaceholderFillerInitialiser<RegistrationMailContext>
    {
        public IMailSender GetMailSender(string mailTemplateName, RegistrationMailContext context)
        {
            return new CoordinatedMailSender(mailTemplateName, context,
                new MessagePlaceholderCombiner<RegistrationMailContext>(context, this,
                    new ActionExecutingUser()), null);
        }

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, RegistrationMailContext context, IActionExecutingUser executingUser)
        {
            // There are three candidates: the login filler sees only context.AffectedUser, while
            // both password fillers take the whole context.
            var allFillers = new List<IPlaceholderFiller>
                             {
                                 new LoginPlaceholderFiller(context.AffectedUser),
                                 new SendPasswordPlaceholderFiller(context),
                                 new SetPasswordPlaceholderFiller(context)
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, RegistrationMailContext context)
        {
            // Both override flags are true. The lambda captures context, so context.ResourceLookup
            // runs only when the filler invokes it, using the context's state at that moment.
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                                                                    {
                                                                        new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), affectedUserOverridesSameData:true, overridesBlanks:true)
                                                                    });
        }

    }
}
