/*
 * Copies four values from an IUserRatingContext into placeholders: the rating categories, item
 * name, item type and overall rating stars. The same text goes to every recipient.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.Mail.ContextData;
    using log4net;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserRatingPlaceholderFiller : IPlaceholderFiller
    {
        static readonly ILog log = LogManager.GetLogger(typeof(UserRatingPlaceholderFiller));

        readonly private IUserRatingContext _context;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.UserItemRatingCategories,
            PlaceHolderKeys.ItemName,
            PlaceHolderKeys.ItemType,
            PlaceHolderKeys.OverallRatingStars
    };

        /// <summary>
        /// Only a null context is refused; the individual values are not checked.
        /// </summary>
        public UserRatingPlaceholderFiller(IUserRatingContext context)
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
            // No formatting happens here, so each placeholder receives exactly the context string.
            placeholderValues[PlaceHolderKeys.UserItemRatingCategories] = _context.UserItemRatingCategories;
            placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemName;
            placeholderValues[PlaceHolderKeys.ItemType] = _context.ItemType;
            placeholderValues[PlaceHolderKeys.OverallRatingStars] = _context.OverallRatingStars;
        }
    }
}
