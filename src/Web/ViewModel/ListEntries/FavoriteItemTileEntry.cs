/*
 * A tile for an item with a creation date and favorite and reservation flags; both flags are fixed
 * at construction and exposed read-only. CreatedDate is formatted on each read by the date-range
 * formatter, with no end date and the options passed in, which default to null. The image tooltip
 * lists the title, then the description.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.Interfaces;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;
using System;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class FavoriteItemTileEntry : BaseTileEntry<Guid>
    {
        private readonly DateTime? _createdDate;
        private readonly Func<string, string> _langSetMapper;
        private readonly DateRangeFormatOptions _formatOptions;
        private readonly bool _isFavorite;
        private readonly bool _isReservation;

        public FavoriteItemTileEntry(Guid id, ItemType itemType,
                   string iconUrl,
                   string title,
                   string description,
                   string linkUrl,
                   DateTime? createdDate,
                   bool isFavorite,
                   bool isReservation,
                   Func<string, string> langSetMapper,
                   DateRangeFormatOptions options = null)
            : base(id, itemType, iconUrl, title,
                    description, linkUrl)
        {
            _createdDate = createdDate;
            _langSetMapper = langSetMapper;
            _formatOptions = options;
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
            _isFavorite = isFavorite;
            _isReservation = isReservation;
        }

        public string CreatedDate
        {
            get
            {
                // A missing date gives an empty string without calling the formatter.
                if (!_createdDate.HasValue)
                    return string.Empty;

                // Rebuilding the date from year, month and day drops the time of day and gives
                // Unspecified kind before the value is formatted as a single date with no end.
                return DateRangeFormatter.FormatDateRange(
                      new DateTime(_createdDate.Value.Year, _createdDate.Value.Month, _createdDate.Value.Day),
                      null,
                      _formatOptions);
            }
        }

        public bool HasStatus
        {
            get
            {
                // Every type except Link reports a status.
                return !(Type == ItemType.Link);
            }
        }

        public bool IsFavorite
        {
            get
            {
                return _isFavorite;
            }
        }

        public bool IsReservation
        {
            get
            {
                return _isReservation;
            }
        }
    }
}
