using System;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Enumerates the card areas in the educational path.
    /// </summary>
    [Serializable]
    public enum EducationCardArea
    {
        /// <summary>
        /// Displays in the admin's tool.
        /// </summary>
        AdminTool = 0,

        /// <summary>
        /// Displays in the learning desktop.
        /// </summary>
        LearnerDesktop = 1
    }
}
