/*
 * Holds the contact and booking data of one mail recipient. An instance is filled either by
 * property name from query results or from a UserBasicDetails. GetFullName composes a display name
 * from the name parts and the logon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Veldabex.Core.Enums;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    [Serializable]
    public class MailRecipient
    {
        public virtual int UserId { get; set; }
        public virtual string Email { get; set; }
        public virtual string FirstName { get; set; }
        public virtual string LastName { get; set; }
        public virtual string Logon { get; set; }
        public virtual string Phone { get; set; }
        public virtual Gender Gender { get; set; }
        public virtual BOTraining.BookingStatus BookingStatus { get; set; }
        public virtual Guid MandatorId { get; set; }
        public virtual int LanguageId { get; set; }
        public virtual Guid? CertificateId { get; set; }
        public virtual Guid? BookingOrganisationUnit_id { get; set; }
        public virtual int? EducationTime { get; set; }

        public MailRecipient() { }

        /// <summary>
        /// A null argument leaves every property at its default. A missing UserId becomes 0, and
        /// Email takes the business address. Phone, booking status, mandator, certificate,
        /// organisation unit and education time are not set here.
        /// </summary>
        public MailRecipient(UserBasicDetails userBasicDetails)
        {
            if (userBasicDetails != null)
            {
                UserId = userBasicDetails.UserId.GetValueOrDefault();
                Email = userBasicDetails.BusinessEmail;
                FirstName = userBasicDetails.FirstName;
                LastName = userBasicDetails.LastName;
                Gender = userBasicDetails.Gender;
                LanguageId = userBasicDetails.LanguageId;
                Logon = userBasicDetails.Logon;
            }
        }
        /// <summary>
        /// Joins the first and last names with a comma and appends the logon in parentheses. For
        /// example, A, B and ab give "A, B (ab)", ab alone gives "(ab)", and all three empty give
        /// an empty string.
        /// </summary>
        public string GetFullName()
        {
            StringBuilder nameBuilder = new StringBuilder(50);
            if (!string.IsNullOrEmpty(FirstName))
            {
                nameBuilder.Append(FirstName);
                if (!string.IsNullOrEmpty(LastName))
                {
                    nameBuilder.Append(", ");
                    nameBuilder.Append(LastName);
                }
            }
            else if (!string.IsNullOrEmpty(LastName))
            {
                nameBuilder.Append(LastName);
            }
            if (!string.IsNullOrEmpty(Logon))
            {
                if (nameBuilder.Length > 0)
                {
                    nameBuilder.Append(" ");
                }
                nameBuilder.AppendFormat("({0})", Logon);

            }
            return nameBuilder.ToString();
        }
    }
}
