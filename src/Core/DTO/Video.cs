/*
 * Data holder for a video: platform type, embedding code, threshold percent, duration in seconds,
 * learning objective and extra properties as a JSON string.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class Video
    {
        public Guid Id { get; set; }
        public Guid MandatorId { get; set; }
        public int Version { get; set; }
        public int PlatformTypeInfo { get; set; }
        public string EmbeddingCode { get; set; }
        public decimal ThresholdPercent { get; set; }
        public int DurationSeconds { get; set; }
        public string LearningObjective { get; set; }
        /// <summary>
        /// Kept as one raw string, so this class neither parses nor validates it.
        /// </summary>
        public string CustomPropertiesJson { get; set; }
    }
}
