/*
 * Builds the placeholder fillers for mails about a training model from an ITrainingModelContext.
 * The general list holds model data and training location, and the personalised list holds
 * salutation, signature and personal data; each is narrowed by BOMail.FindMatchingFillers to the
 * template's placeholder names. The affectedUserOverridesSameData setting of the personal data
 * filler depends on the context's Participants text.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Factory that builds placeholder fillers for a mail template of a training model, e.g. <see cref="ITrainingModelContext"/>
    /// </summary>
    [ComVisible(true)]
    public class TrainingModelMailFactory : IPlaceholderFillerInitialiser<ITrainingModelContext>
    {

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingModelContext context, IActionExecutingUser executingUser)
        {
            AppUser usr = AppUser.Get(context.ExecutingUserId); 

            var allFillers = new List<IPlaceholderFiller>
                             {
                                 new TrainingModelPlaceholderFiller(context, new ActionExecutingUser()),
                                 new TrainingLocationPlaceholderFiller(
                                        context?.TrainingModel?.FullData == null
                                            ? (System.Guid?)null
                                            : context.TrainingModel.FullData["trainingLocation_id"].GetGuidNullable(),
                                        context.AffectedUserId ?? (int?)context.ExecutingUserId)
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingModelContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                              {
                                  new SalutationSignaturePlaceholderFiller((id, name) => context.ResourceLookup(id, name)),
                                  new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), affectedUserOverridesSameData:string.IsNullOrWhiteSpace(context.Participants), overridesBlanks:true)
                              });
        }
    }
}
