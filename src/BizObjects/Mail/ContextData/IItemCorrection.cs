/*
 * Describes a correction of an item, including action type, item name and type, reason and
 * corrector's name, as strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IItemCorrection
    {
        string ActionType { get; }

        string ItemName { get; }

        string ItemType { get; }

        string Reason { get; }

        string CorrectorName { get; }

        /// <summary>
        /// The correction date is the only member that is typed.
        /// </summary>
        DateTime CorrectionDate { get; }
    }
}
