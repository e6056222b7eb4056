/*
 * Builds the org-unit mail props (sender address and signature) for mails to an affected user. The
 * sender and signature types are fixed at construction. Each call then looks up the user's first
 * org unit for mailing and asks BOOrganisationUnits for the signature and sender, passing the
 * mandator's default sender address and friendly name along as data for that lookup.
 */
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums.MailTemplate;

namespace Veldabex.BizObjects.Mail.MailAddressGenerators
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OUAffectedUserPropsGenerator : IOrgUnitMailTemplatePropsGenerator
    {
        private MailTemplateSenderType _mailTemplateSenderType;
        private MailTemplateSignatureType _mailTemplateSignatureType;

        public OUAffectedUserPropsGenerator(MailTemplateSenderType mailSenderType, MailTemplateSignatureType mailSignatureType)
        {
            _mailTemplateSenderType = mailSenderType;
            _mailTemplateSignatureType = mailSignatureType;
        }

        public OrgUnitMailTemplateProps GenerateOrgUnitMailTemplateProps(Mandator mandator, ICoordinatedMailContext mailContext, int? userId, int? languageId)
        {
            var ouId = BOOrganisationUnits.GetFirstUserOUForMailing(userId);
            // Each of the last two flags is true only when its stored type is Standard; userId and
            // languageId are passed through unchanged, including when they are null.
            return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(mandator.Id, ouId, mandator.MailDefaultSenderAddress, mandator.MailDefaultSenderFriendlyName,
                                                                          mandator.ResourceString,
                                                                          languageId,
                                                                          _mailTemplateSenderType == MailTemplateSenderType.Standard,
                                                                          _mailTemplateSignatureType == MailTemplateSignatureType.Standard);
        }
    }
}
