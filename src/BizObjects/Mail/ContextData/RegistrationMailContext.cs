/*
 * Supplies registration mail data from a settable IUser. The URLs, send date and executing user id
 * are plain properties, while AffectedUserDetails and MandatorId are computed from AffectedUser on
 * every read. AffectedUser must therefore be assigned before those members or ResourceLookup are
 * used. ResourceLookup caches the mandator after its first fetch.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public class RegistrationMailContext : ICoordinatedMailContext
    {
        [NonSerialized]
        private Mandator _mandator;

        public IUser AffectedUser { get; set; }

        public UserBasicDetails AffectedUserDetails
        {
            get
            {
                // Builds a new details object on each get, so edits to a returned instance are
                // lost on the next read. This is the only context here that also copies Gender.
                return new UserBasicDetails
                {
                    BusinessEmail = this.AffectedUser.Email,
                    FirstName = this.AffectedUser.Firstname,
                    LanguageId = this.AffectedUser.LanguageId,
                    LastName = this.AffectedUser.Lastname,
                    Logon = this.AffectedUser.Username,
                    UserId = this.AffectedUser.UserId,
                    Gender = this.AffectedUser.Gender
                };
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public DateTime? DateToSend { get; set; }

        public int ExecutingUserId { get; set; }

        public Guid ItemId => System.Guid.Empty;

        /// <summary>
        /// A user without a mandator id maps to Guid.Empty.
        /// </summary>
        public Guid MandatorId => AffectedUser.MandatorId ?? System.Guid.Empty;

        public string Url { get; set; }

        public string ResetPasswordUrl { get; set; }

        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator.ResourceString(languageId, resourceKey);
        }
    }
}
