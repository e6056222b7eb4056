/*
 * Collects the flags that tell why an item, or the module holding it, may be blocked, with
 * item-level causes first and module-level causes after.
 */
using Veldabex.Core.Enums;

namespace Veldabex.Core.DTO
{
    public class BlockingReasons
    {
        public int ItemTypeId { get; set; }
        public bool isBlockedByItemPrecondition { get; set; }
        public bool isBlockedByItemTimeRestriction { get; set; }
        public bool? isMaxExecutionsExceeded { get; set; }
        public bool? isLearningPaths { get; set; }

        public bool isBlockedByModuleTimeRestriction { get; set; }
        public bool isModuleBlocked { get; set; }
        public int isBlockedByModuleReadyForVoluntaryOverride { get; set; }
        public int? isModuleBlockedByPrecondition { get; set; }

        /// <summary>
        /// Casts the stored integer straight to the enum, so an id with no matching member gives an
        /// unnamed ItemType value rather than an error.
        /// </summary>
        public ItemType ItemType { get => (ItemType)ItemTypeId; }
    }
}
