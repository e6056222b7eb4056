using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DRO
{
    /// <summary>
    /// A row of the item statistics (sp_GetItemStatistics, sp_GetItemUsersStatisticsDetail).
    /// No code reads single columns of it yet: the rows are in <see cref="QueryResult{T}.Data"/>.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class ItemsMapping
    {
    }
}
