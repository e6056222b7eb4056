/*
 * Immutable record of one correction to an item: the action type, the item name and type, the
 * reason, the corrector's name and the correction date. CorrectionContext carries it alongside the
 * user to notify.
 */
using System;

namespace Veldabex.BizObjects.Mail.ContextData
{
    public class ItemCorrection : IItemCorrection
    {
        private string _actionType;
        private string _itemName;
        private string _itemType;
        private string _reason;
        private string _correctorName;
        private DateTime _correctionDate;

        /// <summary>
        /// All values are stored as given. CorrectionDate is a non-nullable DateTime, so every
        /// correction needs a date.
        /// </summary>
        public ItemCorrection(string actionType, string itemName, string itemType, string reason, string correctorName, DateTime correctionDate)
        {
            _actionType = actionType;
            _itemName = itemName;
            _itemType = itemType;
            _reason = reason;
            _correctorName = correctorName;
            _correctionDate = correctionDate;
        }

        public string ActionType => _actionType;

        public string ItemName => _itemName;

        public string ItemType => _itemType;

        public string Reason => _reason;

        public string CorrectorName => _correctorName;

        public DateTime CorrectionDate => _correctionDate;
    }
}
