/*
 * A tile that also keeps an optional start and end date and a string-mapping function; its image
 * tooltip lists the title, then the description. TimeRestriction is not cached: each read passes
 * both dates and the mapper to the shared formatter, so its output follows whatever that mapper
 * returns at that time.
 */
using Veldabex.Core.Enums;
using Veldabex.Web.ViewModel.Interfaces;
using WELRODOR.Utils.DateFormatting;
using System;

namespace Veldabex.Web.ViewModel.ListEntries
{
    public class DirectAssignedTileEntry : BaseTileEntry<Guid>
    {
        private readonly DateTime? _startDate;

        private readonly DateTime? _endDate;
        private readonly Func<string, string> _langSetMapper;

        public DirectAssignedTileEntry(Guid id, ItemType itemType,
                                       string iconUrl,
                                       string title,
                                       string description,
                                       string linkUrl,
                                       DateTime? startDate,
                                       DateTime? endDate,
                                       Func<string, string> langSetMapper)
            : base(id, itemType, iconUrl, title,
                    description, linkUrl)
        {
            // Either date may be null; both are handed to the formatter unchanged.
            _startDate = startDate;
            _endDate = endDate;
            _langSetMapper = langSetMapper;
            _imageToolTipInformation.Add(Title);
            _imageToolTipInformation.Add(Description);
        }

        public string TimeRestriction
        {
            get
            {
                return TimeRestrictionFormatter.TimeRestriction(_startDate, _endDate, _langSetMapper);
            }
        }
    }
}
