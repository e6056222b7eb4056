/*
 * Serializable holder for a user's basic details: optional id, language, logon, names, business
 * email, gender and an instance link.
 */
using Veldabex.Core.Enums;
using System;

namespace Veldabex.Core.DTO
{
    [Serializable]
    public class UserBasicDetails
    {
        public int? UserId { get; set; }
        public int LanguageId { get; set; }
        public string Logon { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BusinessEmail { get; set; }
        public Gender Gender { get; set; }
        public string InstanceLink { get; set; }
    }
}
