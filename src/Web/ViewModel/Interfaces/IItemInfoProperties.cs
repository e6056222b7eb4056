using System;
using Veldabex.Web.UI.ViewModel.DTO;

namespace Veldabex.Web.ViewModel.Interfaces
{
    /// <summary>
    /// What the header of an item's info page shows of the item.
    /// </summary>
    public interface IItemInfoProperties
    {
        Guid? ImageId { get; }

        string Title { get; }

        string Description { get; }

        bool MarkedAsFavorite { get; }

        EducationTimeInfo EducationTime { get; }

        RatingInfo Ratings { get; }

        bool IsRateable { get; }

        bool ShowRatingsFromOthers { get; }

        bool IsPermissionRequired { get; }
    }
}
