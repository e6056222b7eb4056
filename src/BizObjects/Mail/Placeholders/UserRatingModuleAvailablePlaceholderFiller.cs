/*
 * Copies an item name and an item rating link from an IUserRatingContext into two placeholders,
 * identically for every recipient.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.Mail.ContextData;
    using log4net;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserRatingModuleAvailablePlaceholderFiller : IPlaceholderFiller
    {
        static readonly ILog log = LogManager.GetLogger(typeof(UserRatingModuleAvailablePlaceholderFiller));

        readonly private IUserRatingContext _context;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.ItemName,
            PlaceHolderKeys.ItemRatingLink
    };

        /// <summary>
        /// Only a null context is refused; its values are not checked, so null values are written
        /// as null.
        /// </summary>
        public UserRatingModuleAvailablePlaceholderFiller(IUserRatingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            else
            {
                _context = context;
            }
        }

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemName;
            // The rating link is written as given, without being wrapped in an anchor.
            placeholderValues[PlaceHolderKeys.ItemRatingLink] = _context.ItemRatingLink;
        }
    }
}
