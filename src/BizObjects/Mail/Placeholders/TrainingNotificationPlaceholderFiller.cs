/*
 * Fills the training-notification placeholders from a prepared ITrainingNotificationContext,
 * mostly by copying its preformatted strings. Three link placeholders are built on each fill. The
 * webinar link comes from the training's external link and label. The virtual session link comes
 * from TrainingModelPlaceholderFiller.GetVirtualSessionLink for the affected user. The transfer
 * URL is an event-feedback anchor into Desktop.aspx. An optional custom key/value pair is added to
 * the reported keys at construction and written as given on each fill.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.Mail.ContextData;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingNotificationPlaceholderFiller : IPlaceholderFiller
    {
        readonly private ITrainingNotificationContext _context;
        /// <summary>
        /// When set, its key joins PlaceholdersFilled and its value is written after most standard
        /// keys. It therefore overrides a standard key with the same name, except TransferURL,
        /// which is written after it.
        /// </summary>
        readonly private KeyValuePair<string, string>? _customPlaceholder;
        /// <summary>
        /// Lazy caches: null means not yet computed. Once set, later changes to the training's link
        /// fields are not seen by this instance.
        /// </summary>
        private bool? _hasExternalTrainingLink;
        private bool? _hasExternalTrainingLinkLabel;

        public TrainingNotificationPlaceholderFiller(ITrainingNotificationContext context, KeyValuePair<string, string>? customPlaceholder)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            else
            {
                _context = context;
                _customPlaceholder = customPlaceholder;
                // The Contains check prevents a duplicate entry when the custom key is already one
                // of the standard keys.
                if (customPlaceholder != null)
                {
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

        /// <summary>
        /// An instance field, so adding the custom key changes only this filler's list.
        /// </summary>
        readonly System.Collections.Generic.List<string> _placeholdersFilled = new System.Collections.Generic.List<string>() { 
            PlaceHolderKeys.Seminar,
            PlaceHolderKeys.StartDate,
            PlaceHolderKeys.EndDate,
            PlaceHolderKeys.StartDateOnly,
            PlaceHolderKeys.EndDateOnly,
            PlaceHolderKeys.DateRange,
            PlaceHolderKeys.DateRangeFormatted,
            PlaceHolderKeys.WeekCount,
            PlaceHolderKeys.Webinarlink,
            PlaceHolderKeys.VirtualSessionLink,
            PlaceHolderKeys.TransferURL
    };

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            placeholderValues[PlaceHolderKeys.Seminar] = _context.Seminar;
            placeholderValues[PlaceHolderKeys.StartDate] = _context.StartDate;
            placeholderValues[PlaceHolderKeys.EndDate] = _context.EndDate;
            placeholderValues[PlaceHolderKeys.StartDateOnly] = _context.StartDateOnly;
            placeholderValues[PlaceHolderKeys.EndDateOnly] = _context.EndDateOnly;
            // The DateRange key gets the context's DateRangeOld, while DateRangeFormatted gets its
            // DateRange.
            placeholderValues[PlaceHolderKeys.DateRange] = _context.DateRangeOld;
            placeholderValues[PlaceHolderKeys.DateRangeFormatted] = _context.DateRange;
            placeholderValues[PlaceHolderKeys.WeekCount] = _context.WeekCount;
            // Empty string when the training has no external link.
            placeholderValues[PlaceHolderKeys.Webinarlink] = GetExternalTrainingLink();
            placeholderValues[PlaceHolderKeys.VirtualSessionLink] = GetVirtualSessionLink();
            if (_customPlaceholder.HasValue)
            {
                placeholderValues[_customPlaceholder.Value.Key] = _customPlaceholder.Value.Value;
            }
            // The only standard value that depends on the recipient.
            placeholderValues[PlaceHolderKeys.TransferURL] = GetTransferURL(recipient);
        }

        private bool HasExternalTrainingLink
        {
            get
            {
                if (!_hasExternalTrainingLink.HasValue)
                {
                    // A whitespace-only link counts as absent, just as null or empty does.
                    _hasExternalTrainingLink = !string.IsNullOrWhiteSpace(_context.Training.ExternalLink);
                }

                return _hasExternalTrainingLink.Value;
            }
        }

        private bool HasExternalTrainingLinkLabel
        {
            get
            {
                if (!_hasExternalTrainingLinkLabel.HasValue)
                {
                    _hasExternalTrainingLinkLabel = !string.IsNullOrWhiteSpace(_context.Training.ExternalLinkLabel);
                }

                return _hasExternalTrainingLinkLabel.Value;
            }
        }

        private string ExternalTrainingLink
        {
            get
            {
                if (!HasExternalTrainingLink)
                {
                    return string.Empty;
                }

                return _context.Training.ExternalLink;
            }
        }

        private string ExternalTrainingLinkLabel
        {
            get
            {
                if (!HasExternalTrainingLinkLabel)
                {
                    // Without a label the URL itself becomes the anchor text, so a link U gives an
                    // anchor with href U and text U.
                    return ExternalTrainingLink;
                }

                return _context.Training.ExternalLinkLabel;
            }
        }

        string GetExternalTrainingLink()
        {
            string out_URL = string.Empty;
            if (HasExternalTrainingLink)
            {
                // The href is single-quoted, and both values are inserted without encoding.
                out_URL = string.Format("<a href='{0}'>{1}</a>",
                  this.ExternalTrainingLink,
                  this.ExternalTrainingLinkLabel);
            }
            return out_URL;
        }

        string GetVirtualSessionLink()
        {
            string out_URL = string.Empty;

            // Reads "isVirtual" from the training's FullData, and GetBool falls back to false.
            if (WELRODOR.Utils.CommonHelper.GetBool(_context.Training.FullData["isVirtual"], false))
            {
                // A link is built only for a virtual training whose affected user has an ID. It
                // uses the context's affected user, not the recipient; in every other case the
                // result is an empty string.
                if (null != _context.AffectedUserDetails)
                {
                    if (_context.AffectedUserDetails.UserId.HasValue)
                    {
                        // The mandator and the executing user are loaded again on each fill.
                        Mandator mandator = BOMandator.GetMandator(_context.MandatorId);
                        AppUser appUser = AppUser.Get(_context.ExecutingUserId);

                        out_URL = TrainingModelPlaceholderFiller.GetVirtualSessionLink(_context.ItemId, _context.AffectedUserDetails.UserId.Value, mandator, appUser);
                    }
                }
            }

            return out_URL;
        }

        string GetTransferURL(MailRecipient recipient)
        {
            string out_URL = string.Empty;

            // Without an event feedback ID the placeholder is an empty string.
            if (_context.Training.EventFeedbackId != null)
            {
                Mandator mandator = BOMandator.GetMandator(_context.MandatorId);
                AppUser appUser = AppUser.Get(_context.ExecutingUserId);

                // Generate a full feedback url that can be used from outside of the page
                string instanceLink = null;

                // For a user ID of 0 or less no user row is read, instanceLink stays null, and the
                // base URL is built from the mandator alone.
                if (recipient.UserId > 0)
                {
                    System.Data.DataRow drUser = BOUser.Select(recipient.UserId);
                    if (drUser != null)
                    {
                        // The user's instance link column is read with null as the fallback value.
                        instanceLink = Veldabex.DataAccess.DbUtil.GetColumnValue(drUser, BOUser.Columns.InstanceLink, (string)null);
                    }
                }

                string baseUrl = BOLinks.GetLinkBaseUrl(mandator, (string)null, instanceLink);
                // The enum value goes into the query string as its integer.
                int mode = (int)BOTests.TestDesktopMode.EventFeedback;

                // The anchor text comes from the mandator's resources, with no recipient language
                // passed.
                string text = mandator.ResourceString("AdminTool.Inhalt.Trainings.AdminTrainingTitleEdit.Label.EventFeedback");

                // The query names the TrainingInfo subroom and carries item_id, mandator_id, type,
                // autostart=1 and test_id, none of them URL-encoded.
                string url = String.Format("{0}/Desktop.aspx?room=Curriculum&subroom=TrainingInfo&item_id={1}&mandator_id={2}&type={3}" +
                    "&autostart=1&test_id={4}",
                    baseUrl, _context.ItemId, mandator.Id, mode, _context.Training.EventFeedbackId.ToString());

                out_URL = String.Format("<a href=\"{0}\">{1}</a>", url, text);
            }

            return out_URL;
        }
    }
}
