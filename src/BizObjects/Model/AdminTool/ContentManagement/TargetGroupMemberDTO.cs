using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    #region Enums

    /// <summary>
    /// Logic operator enum
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum LogicOperator
    {
        /// <summary>
        /// And
        /// </summary>
        AND = 0,

        /// <summary>
        /// Or
        /// </summary>
        OR = 1
    }

    /// <summary>
    /// Target group update mode enumeration
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    public enum TargetGroupUpdateMode
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// AppendOnly
        /// </summary>
        AppendOnly = 1,

        /// <summary>
        /// AppendAndRemoveOwn
        /// </summary>
        AppendAndRemoveOwn = 2,

        /// <summary>
        /// AppendAndRemoveAll
        /// </summary>
        AppendAndRemoveAll = 3,

        /// <summary>
        /// AppendAndAssignManager
        /// </summary>
        AppendAndAssignManager = 4
    }
    #endregion
}
