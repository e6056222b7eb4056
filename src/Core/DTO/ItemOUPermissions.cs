using System;
using System.Collections.Generic;

namespace Veldabex.Core.DTO
{
    /// <summary>
    /// DTO with permissions for pair:
    /// Organization unit, item (module/training)
    /// </summary>
    public class ItemOUPermissions
    {
        public Guid ItemId { get; set; }
        /// <summary>
        /// One entry per organisation unit id; stays null until assigned, as there is no
        /// initialiser.
        /// </summary>
        public Dictionary<Guid, int> Permissions { get; set; }
        public int Version { get; set; }
    }
}
