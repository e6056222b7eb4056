using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.DRO
{
    /// <summary>
    /// A row of the recertification overview (sp_StatsGetReCertificationOverview).
    /// No code reads single columns of it yet: the rows are in <see cref="QueryResult{T}.Data"/>.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public class ReCertificationOverview
    {
    }
}
