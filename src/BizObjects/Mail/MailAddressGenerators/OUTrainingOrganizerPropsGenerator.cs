/*
 * Picks the organisational unit whose sender address and signature a mail uses. For training
 * contexts this is the training's organizer; for all other contexts no unit is passed. The
 * mandator's default organizer address and friendly name are passed in both cases.
 */
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums.MailTemplate;

namespace Veldabex.BizObjects.Mail.MailAddressGenerators
{
    public class OUTrainingOrganizerPropsGenerator : IOrgUnitMailTemplatePropsGenerator
    {
        private MailTemplateSenderType _mailTemplateSenderType;
        private MailTemplateSignatureType _mailTemplateSignatureType;

        /// <summary>
        /// The two template types are kept only to decide, on each call, whether the standard
        /// sender and the standard signature apply.
        /// </summary>
        public OUTrainingOrganizerPropsGenerator(MailTemplateSenderType mailSenderType, MailTemplateSignatureType mailSignatureType)
        {
            _mailTemplateSenderType = mailSenderType;
            _mailTemplateSignatureType = mailSignatureType;
        }

        public OrgUnitMailTemplateProps GenerateOrgUnitMailTemplateProps(Mandator mandator, ICoordinatedMailContext mailContext, int? userId, int? languageId)
        {
            // The OrganizerId from the context takes precedence. Only when it is null is the
            // organizer looked up by TrainingId.
            if (mailContext is ITrainingContext trainingContext)
            {
                var organizerId = trainingContext.OrganizerId;
                if (!trainingContext.OrganizerId.HasValue)
                {
                    organizerId = BOTraining.GetTrainingOrganizerId(trainingContext.TrainingId);
                }
                // mandator.ResourceString is passed as a delegate bound to this mandator. Each of
                // the two flags is true only when its configured type is Standard.
                return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(mandator.Id, organizerId, mandator.MailDefaultOrganizerAddress, mandator.MailDefaultOrganizerFriendlyName, mandator.ResourceString, languageId, _mailTemplateSenderType == MailTemplateSenderType.Standard, _mailTemplateSignatureType == MailTemplateSignatureType.Standard);
            }


            // Non-training contexts pass null as the organizer id, and the remaining arguments
            // match the training branch.
            return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(mandator.Id, null, mandator.MailDefaultOrganizerAddress, mandator.MailDefaultOrganizerFriendlyName, mandator.ResourceString, languageId, _mailTemplateSenderType == MailTemplateSenderType.Standard, _mailTemplateSignatureType == MailTemplateSignatureType.Standard);
        }
    }
}
