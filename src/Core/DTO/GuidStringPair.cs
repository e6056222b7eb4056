using System;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// Everybody loves pairs. On client side, they can be used to fill lists/dropdowns with IDs and user-readable titles.
    /// </summary>
    public class GuidStringPair
    {
        /// <summary>
        /// Renaming these lowercase properties changes the member names that name-based serializers
        /// emit.
        /// </summary>
        public Guid id { get; set; }
        public string title { get; set; }
    }
}
