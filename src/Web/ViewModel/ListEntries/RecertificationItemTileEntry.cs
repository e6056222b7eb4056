/*
 * A tile for an item with an optional expiration date and an expiration state. Both are fixed at
 * construction and rendered on each read: the date by the date-range formatter with the given
 * options, which default to null, and the state as its enum member name.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.Interfaces;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using System;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class RecertificationItemTileEntry : BaseTileEntry<Guid>
    {
        private readonly DateTime? _expirationDate;
        private readonly ExpirationStates _expirationType;
        private readonly DateRangeFormatOptions _formatOptions;

        public RecertificationItemTileEntry(Guid id, ItemType itemType,
                                      string iconUrl,
                                      string title,
                                      string description,
                                      string linkUrl,
                                      DateTime? expirationDate,
                                      ExpirationStates expirationType,
                                      DateRangeFormatOptions options = null)
            : base(id, itemType, iconUrl, title,
                    description, linkUrl)
        {
            _expirationDate = expirationDate;
            _expirationType = expirationType;
            _formatOptions = options;
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }

        public string ExpirationDate
        {
            get
            {
                // No expiration date gives an empty string.
                if (!_expirationDate.HasValue)
                    return string.Empty;

                // Only year, month and day are passed on, with a null end, so the formatter
                // receives a single midnight date.
                return DateRangeFormatter.FormatDateRange(
                                           new DateTime(_expirationDate.Value.Year, _expirationDate.Value.Month, _expirationDate.Value.Day),
                                           null,
                                           _formatOptions);
            }
        }

        public string ExpirationState
        {
            get
            {
                // Gives the enum member's name; a value with no named member prints as its number.
                return _expirationType.ToString();
            }

        }
    }
}
