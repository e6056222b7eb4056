/*
 * Builds organisation unit template properties for a mail from the mandator and the mail context.
 * The user id and language id are nullable, so callers may pass neither.
 */
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.MailAddressGenerators
{
    [ComVisible(true)]
    public interface IOrgUnitMailTemplatePropsGenerator
    {
        OrgUnitMailTemplateProps GenerateOrgUnitMailTemplateProps(Mandator mandator, ICoordinatedMailContext mailContext, int? userId, int? languageId);
    }
}
