/*
 * Base header data for an item page, built from an IItemInfoProperties source. Subclasses such as
 * HeaderInfo and EduOfferHeaderInfo call the public constructor and then set their own display
 * texts and flags.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core;
using Veldabex.Web.UI.ViewModel.DTO;
using Veldabex.Web.ViewModel.Interfaces;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class ItemHeaderInfo
    {
        /// <summary>
        /// Lets a subclass skip copying from an item; the get-only properties then keep their
        /// default values.
        /// </summary>
        protected ItemHeaderInfo() { }

        /// <summary>
        /// Copies values from item once, and the get-only properties cannot change afterwards.
        /// EducationTime stays settable, so a caller may replace the potential time read here. item
        /// must not be null, since its members are read directly.
        /// </summary>
        public ItemHeaderInfo(IItemInfoProperties item) {
            ImageId = item.ImageId;
            Title = item.Title;
            Description = item.Description;
            MarkedAsFavorite = item.MarkedAsFavorite;
            EducationTime = item.EducationTime.PotentialEducationTime;
            Ratings = item.Ratings;
            IsRateable = item.IsRateable;
            ShowRatingsFromOthers = item.ShowRatingsFromOthers;
            IsPermissionRequired = item.IsPermissionRequired;
        }

        public Guid? ImageId { get; }
        public string Title { get; }
        public string Description { get; }
        public bool MarkedAsFavorite { get; }
        public int? EducationTime { get; set; }
        public RatingInfo Ratings { get; }
        public bool IsRateable { get; }
        public bool ShowRatingsFromOthers { get; }
        public string ImageSource { get; set; }
        public bool IsBookable { get; set; }
        public bool IsPermissionRequired { get; }
        public bool IsEducationTimeVisible { get; set; }
        public bool IsCertificateVisible { get; set; }
        public bool IsStatusVisible { get; set; }
        public string TextLinkButton { get; set; }
        public List<Pictogram> Pictograms { get; set; }
        public string TextBackButton { get; set; }
        public string TextButtonBook { get; set; }
        public string TextTooltipFavoriteButton { get; set; }
        public string InfoUrl { get; set; }
    }
}
