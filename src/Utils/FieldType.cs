using System.Runtime.InteropServices;

namespace Veldabex.Utils
{
    /// <summary>
    /// Data type of a user field used in the conditions of target group assignment rules.
    /// </summary>
    [ComVisible(true)]
    public enum FieldType
    {
        Unknown = 0,
        String = 1,
        Number = 2,
        Date = 3,
        Boolean = 4,
        Guid = 5,
        Assignment = 6
    }
}
