/*
 * Bundles an organisation unit's sender address and signature; both are fixed at construction,
 * since their setters are private.
 */
using System.Net.Mail;

namespace Veldabex.Core.DTO
{
    public class OrgUnitMailTemplateProps
    {
        public MailAddress OUMailAddress { get; private set; }

        public string OUMailSignature { get; private set; }

        public OrgUnitMailTemplateProps(MailAddress mailAddress, string mailSignature)
        {
            OUMailAddress = mailAddress;
            OUMailSignature = mailSignature;
        }
    }
}
