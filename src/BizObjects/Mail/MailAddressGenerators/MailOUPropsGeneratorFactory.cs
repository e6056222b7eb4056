using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.Enums.MailTemplate;

namespace Veldabex.BizObjects.Mail.MailAddressGenerators
{
    /// <summary>
    /// This class is used to create the right object instace depending on the Type actively set and also depending to the rule if that exist.
    /// e.g. TrainingOrganiezr Email will only be generated if this particular mail template is registered for a trainging.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MailOUPropsGeneratorFactory
    {
        /// <summary>
        /// Only the Trainings category gets the training-organizer generator. Every other category,
        /// including values added to the enum later, falls back to the affected-user generator.
        /// Both generators receive the same sender and signature types.
        /// </summary>
        public static IOrgUnitMailTemplatePropsGenerator GetMailAddressGenerator(MailTemplateCategoryType mailTemplateCategory,
            MailTemplateSenderType mailTemplateSenderType, MailTemplateSignatureType mailTemplateSignatureType)
        {
            if (mailTemplateCategory == MailTemplateCategoryType.Trainings)
                return new OUTrainingOrganizerPropsGenerator(mailTemplateSenderType, mailTemplateSignatureType);

            return new OUAffectedUserPropsGenerator(mailTemplateSenderType, mailTemplateSignatureType);
        }
    }
}
