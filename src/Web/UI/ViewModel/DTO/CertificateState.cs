/*
 * Holds the optional certificate ids linked to an item and to a user.
 */
using System;

namespace Veldabex.Web.UI.ViewModel.DTO
{
    public class CertificateState
    {
        public Guid? ItemCertificate { get; set; }
        public Guid? UserCertificate { get; set; }
    }
}
