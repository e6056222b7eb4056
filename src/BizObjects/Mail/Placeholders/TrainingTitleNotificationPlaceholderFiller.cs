/*
 * Fills the placeholders of a training-title notification about one affected user from an
 * ITrainingTitleNotificationContext. The constructor refuses a context without affected-user
 * details or without their UserId, which FillPlaceholders relies on when it loads that user.
 * Seminar and Tag are copied from the context. The user text comes from the affected user's names,
 * or from a localized "unknown" text. An optional custom pair is added to the reported keys and
 * written last.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.Mail.ContextData;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleNotificationPlaceholderFiller : IPlaceholderFiller
    {
        readonly static ILog log = LogManager.GetLogger(typeof(TrainingTitleNotificationPlaceholderFiller));

        readonly private ITrainingTitleNotificationContext _context;
        readonly private KeyValuePair<string, string>? _customPlaceholder;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.Seminar,
            PlaceHolderKeys.ItemInfoLink,
            PlaceHolderKeys.Tag,
            PlaceHolderKeys.User,
            PlaceHolderKeys.CurrentDate
    };

        public TrainingTitleNotificationPlaceholderFiller(ITrainingTitleNotificationContext context, KeyValuePair<string, string>? customPlaceholder)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            else if (context.AffectedUserDetails?.UserId == null)
            {
                throw new ArgumentNullException("Data for the affected user is not provided for the TrainingTitleNotificationPlaceholderFiller");
            }
            else
            {
                _context = context;
                _customPlaceholder = customPlaceholder;
                if (customPlaceholder != null)
                {
                    // Prevents a duplicate entry when the custom key is already a standard key.
                    if (!_placeholdersFilled.Contains(customPlaceholder.Value.Key))
                    {
                        _placeholdersFilled.Add(customPlaceholder.Value.Key);
                    }
                }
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
            // Holds the affected user's ID; the loaded AppUser only supplies the resource for the
            // unknown-user text.
            var executingUserId = _context.AffectedUserDetails.UserId.Value;
            AppUser executingUser = AppUser.Get(executingUserId);
            placeholderValues[PlaceHolderKeys.Seminar] = _context.Seminar;
            placeholderValues[PlaceHolderKeys.Tag] = _context.Tag;
            // The unknown text is used only when both names are empty. A single name still goes
            // through the format, so first name "Ann" with a null last name gives "Ann " with a
            // trailing space.
            if (string.IsNullOrEmpty(_context.AffectedUserDetails.FirstName) && (string.IsNullOrEmpty(_context.AffectedUserDetails.LastName)))
            {
                placeholderValues[PlaceHolderKeys.User] = executingUser.ResourceString("AdminTool.General.Unknown");
            }
            else
            {
                placeholderValues[PlaceHolderKeys.User] = string.Format("{0} {1}", _context.AffectedUserDetails.FirstName, _context.AffectedUserDetails.LastName);
            }
            // Converted with its default ToString, with no explicit format.
            placeholderValues[PlaceHolderKeys.CurrentDate] = _context.DateToSend.ToString();
            if (_customPlaceholder.HasValue)
            {
                // Written last, so it overrides any standard key with the same name.
                placeholderValues[_customPlaceholder.Value.Key] = _customPlaceholder.Value.Value;
            }
        }
    }
}
