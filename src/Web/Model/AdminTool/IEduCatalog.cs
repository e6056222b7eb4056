using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.Web.Model.AdminTool
{
    /// <summary>
    /// The education catalogue settings of a model: whether and for whom it is offered in the catalogue, its ratings,
    /// and the booking information shown there.
    /// </summary>
    [ComVisible(true)]
    public interface IEduCatalog
    {
        string TrainerInfo { get; set; }

        bool IsRateable { get; set; }

        bool ShowRatingFromOthers { get; set; }

        List<Guid> ExcludedRatingCategories { get; set; }

        int? RatingReminderWeeks { get; set; }

        bool IsAvailableForEduCatalog { get; set; }

        bool IsRestrictedByTargetGroup { get; set; }

        Dictionary<int, string> SelectedTargetGroups { get; set; }

        List<Guid> SelectedOUsForEduCatalog { get; set; }

        decimal? Costs { get; set; }

        string CancellationPolicy { get; set; }

        string Requirements { get; set; }

        bool IsPermissionRequired { get; set; }

        int? MaximumParticipants { get; set; }
    }
}
