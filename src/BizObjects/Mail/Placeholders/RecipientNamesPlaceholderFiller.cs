/*
 * Fills the user, first name, last name and logon placeholders for one recipient; the last three
 * are copied straight from the MailRecipient.
 */
using System.Collections.Generic;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class RecipientNamesPlaceholderFiller : IPlaceholderFiller
    {
        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "user",
            "firstname",
            "lastname",
            "logonname"
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            string value = string.Empty;
            // The loaded AppUser supplies both the localized "Unknown" text and the full name used
            // for the user placeholder.
            AppUser appUser = AppUser.Get(recipient.UserId, false);

            if (appUser != null)
            {
               value = appUser.ResourceString("AdminTool.General.Unknown");   
            }

            // The user placeholder gets the Unknown text only when both recipient names are empty.
            // Otherwise it is the AppUser's first and last name joined by a space.
            if (string.IsNullOrEmpty(recipient.FirstName) && string.IsNullOrEmpty(recipient.LastName))
            {
                placeholderValues[PlaceHolderKeys.User] = value;
            }
            else
            {
                placeholderValues[PlaceHolderKeys.User] = appUser.Firstname + ' ' + appUser.Lastname;
            }

            placeholderValues["firstname"] = recipient.FirstName;
            placeholderValues["lastname"] = recipient.LastName;
            placeholderValues["logonname"] = recipient.Logon;
        }
    }
}
