/*
 * COM-visible contract that hands out three lists of string-typed entry actions: one for before
 * deletion, one for deletion and one for restoring.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Deletion.Interfaces;

namespace Veldabex.BizObjects.StatusDeletion.Interfaces
{
    /// <summary>
    /// Contains data action
    /// </summary>
    [ComVisible(true)]
    public interface IStatusActions
    {
        List<IEntryAction<string>> PreDeleteActions();

        List<IEntryAction<string>> DeleteActions();

        List<IEntryAction<string>> RestoreActions();
    }
}
