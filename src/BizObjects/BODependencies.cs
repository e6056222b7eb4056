using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    /// <summary>
    /// For whom an entry (e.g. a message) is meant: everybody of the mandator or only the members of its target groups.
    /// </summary>
    [ComVisible(true)]
    public class BODependencies
    {
        /// <summary>
        /// Column dependencyType_id.
        /// </summary>
        public enum DependencyTypeId
        {
            /// <summary>Everybody of the mandator.</summary>
            none = 0,
            /// <summary>Only the members of the assigned target groups.</summary>
            TargetGroup = 1
        }
    }
}
