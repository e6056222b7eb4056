/*
 * Builds the placeholder fillers for mails about a training's time from an ITrainingTimeContext.
 * The general list holds the seminar title, virtual training and external link, and the
 * personalised list holds training time, salutation, signature and personal data. A constructor
 * flag, true by default, is handed positionally to the personal data filler. context.Training is
 * dereferenced directly in both methods, so it must be set before either is called.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.Mail.Placeholders;

namespace Veldabex.BizObjects.Mail
{
    /// <summary>
    /// Factory that builds placeholder fillers for a mail template of a training time, e.g. <see cref="ITrainingTimeContext"/>
    /// </summary>
    [ComVisible(true)]
    public class TrainingTimeMailFactory : IPlaceholderFillerInitialiser<ITrainingTimeContext>
    {
        /// <summary>
        /// True unless the bool constructor sets it otherwise; it is read only in
        /// InitialisePersonalisedFillers.
        /// </summary>
        private bool _forceGenderSalutation;

        public TrainingTimeMailFactory()
        {
            _forceGenderSalutation = true;
        }
        public TrainingTimeMailFactory(bool forceGenderSalutation)
        {
            _forceGenderSalutation = forceGenderSalutation;
        }

        public List<IPlaceholderFiller> InitialiseFillers(List<string> templatePlaceholders, ITrainingTimeContext context, IActionExecutingUser executingUser)
        {
            var allFillers = new List<IPlaceholderFiller>
                             {
                                 new TrainingEventTitlePlaceholderFiller(context.Seminar),
                                 new VirtualTrainingPlaceholderFiller(context.MandatorId, context.ExecutingUserId, context.TrainingId ?? System.Guid.Empty, context.Training.IsVirtual),
                                 new TrainingExternalLinkPlaceholderFiller(context.Training.ExternalLink, context.Training.ExternalLinkLabel)
                             };
            return BOMail.FindMatchingFillers(templatePlaceholders, allFillers);
        }

        public List<IPlaceholderFiller> InitialisePersonalisedFillers(List<string> templatePlaceholders, ITrainingTimeContext context)
        {
            return BOMail.FindMatchingFillers(templatePlaceholders, new List<IPlaceholderFiller>
                              {
                                  new TrainingTimePlaceholderFiller(context.Training.StartDate, context.Training.EndDate, context.Training.BufferBefore, context.Training.BufferAfter, (id, name) => context.ResourceLookup(id, name)),
                                  new SalutationSignaturePlaceholderFiller((id, name)=>context.ResourceLookup(id,name)),
                                  new PersonalisedDataPlaceholderFiller((id, name)=>context.ResourceLookup(id,name), _forceGenderSalutation, overridesBlanks:true)                                                                    
                              });
        }

    }
}
