using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// A video assigned to a learner (a row of sp_GetAssignedVideosForLearner, see <see cref="BOVideos.GetAssignedVideosForLearner"/>).
    /// Dates are ISO 8601 strings.
    /// </summary>
    [ComVisible(true)]
    public class LearnerVideoItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public int DurationSeconds { get; set; }
        public int? PotentialEduTimeMinutes { get; set; }
        public string EmbeddingCode { get; set; }
        public string ImageUrl { get; set; }
        public int ItemStatus { get; set; }
        public float PercentageComplete { get; set; }
        public string VideoPlatformType { get; set; }
    }
}
