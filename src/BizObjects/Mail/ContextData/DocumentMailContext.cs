/*
 * Mail context about a document that a user has read. It keeps the item name and id and the
 * reading user, and exposes that user's names, mandator and id as the context's own values. There
 * is no send date: DateToSend always returns null.
 */
using System;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class DocumentMailContext : IDocumentContext
    {
        private IUser _userWhoReadDocument;
        private string _itemName;
        private Guid _itemId;
        private Mandator _mandator;

        /// <summary>
        /// userWhoReadDocument must be non-null. Its fields are copied into AffectedUserDetails
        /// here, while the name, mandator and id getters read the live object on every call.
        /// </summary>
        public DocumentMailContext(string itemName, Guid itemId, IUser userWhoReadDocument)
        {
            _itemName = itemName;
            _itemId = itemId;
            _userWhoReadDocument = userWhoReadDocument;

            AffectedUserDetails = new UserBasicDetails
            {
                UserId = userWhoReadDocument.UserId,
                FirstName = userWhoReadDocument.Firstname,
                LastName = userWhoReadDocument.Lastname,
                BusinessEmail = userWhoReadDocument.Email,
                LanguageId = userWhoReadDocument.LanguageId,
                Logon = userWhoReadDocument.Username
            };
        }

        public string Firstname => _userWhoReadDocument.Firstname;

        public string Lastname => _userWhoReadDocument.Lastname;

        public string ItemName => _itemName;

        /// <summary>
        /// Joins first and last name with one space, so "Ann" and "Lee" give "Ann Lee". A null
        /// first name gives " Lee", because concatenation treats null as empty.
        /// </summary>
        public string User => _userWhoReadDocument.Firstname + " " + _userWhoReadDocument.Lastname;

        public Guid ItemId => _itemId;

        /// <summary>
        /// Throws InvalidOperationException when the reading user has no MandatorId, as
        /// ResourceLookup does on its first call.
        /// </summary>
        public Guid MandatorId => _userWhoReadDocument.MandatorId.Value;
        public int ExecutingUserId => _userWhoReadDocument.UserId;

        public UserBasicDetails AffectedUserDetails { get; set; }

        public DateTime? DateToSend => null;

        public string ResourceLookup(int languageId, string resourceKey)
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(_userWhoReadDocument.MandatorId.Value);
            }
            return _mandator.ResourceString(languageId, resourceKey);
        }
    }

}
