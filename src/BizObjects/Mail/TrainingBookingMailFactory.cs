/*
 * Builds the placeholder fillers for training booking mails from an ITrainingBookingContext. The
 * personalised list uses BOMail.FindMatchingFillers like the other factories, but the general list
 * is filtered inline by set intersection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Factory that builds placeholder fillers for a mail template of a training booking, e.g. <see cref="ITrainingBookingContext"/>
    /// </summary>
    [ComVisible(true)]
    public class TrainingBookingMailFactory : IPlaceholderFillerInitialiser<ITrainingBookingContext>
    {
        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingBookingContext context, IActionExecutingUser executingUser)
        {
            var fillers = new List<IPlaceholderFiller>();
            // The lambda is created and invoked at once on a single
            // TrainingBookingPlaceholderFiller. The filler is added only if at least one template
            // placeholder appears in PlaceholdersFilled under ordinal, case-sensitive string
            // equality, so a template with none of them gets an empty list.
            new System.Action<IPlaceholderFiller>(filler => { if (templatePlaceholders.Intersect(filler.PlaceholdersFilled).Any()) fillers.Add(filler); })
                (new TrainingBookingPlaceholderFiller(context));
            return fillers;
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingBookingContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                              {
                                  new SalutationSignaturePlaceholderFiller((id, name) => context.ResourceLookup(id, name)),
                                  new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), affectedUserOverridesSameData:true, overridesBlanks:true)
                              });
        }
    }
}
