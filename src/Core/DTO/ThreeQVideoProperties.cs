/*
 * Playout id plus optional project id and key for a video.
 */
using System;

namespace Veldabex.Core.DTO
{
    public class ThreeQVideoProperties
    {
        public Guid PlayoutId { get; set; }

        public int? ProjectId { get; set; }

        public string ProjectKey { get; set; }
    }
}
