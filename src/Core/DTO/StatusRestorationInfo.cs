/*
 * Holds the outcome of a status restoration: how many restorations were attempted, the ids that
 * were restored and free-text notes on extra and unrestored statuses.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.Core.DTO
{
    public class StatusRestorationInfo
    {
        public StatusRestorationInfo()
        {
        }

        private List<Guid> _restoredStatusIds = new List<Guid>();
        public int CountStatusesRestoresAttempted { get; set; }
        /// <summary>
        /// Read-only reference to a list created with the object, so callers add ids to it directly
        /// and it is never null.
        /// </summary>
        public List<Guid> RestoredStatusIds { get { return _restoredStatusIds; } }
        public string ExtraRestored { get; set; }
        public string NotRestored { get; set; }
    }
}
