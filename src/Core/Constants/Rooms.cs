/*
 * String constants naming rooms. EDUCATION_CATALOG holds "eduoffers", so the constant's name and
 * its value differ.
 */
namespace Veldabex.Core.Constants
{
    public static class Rooms
    {
        public const string CURRICULUM = "curriculum";
        public const string EDUCATION_CATALOG = "eduoffers";
        public const string EDUCATIONAL_HISTORY = "educationalhistory";
        public const string APPOINTMENTS = "appointments";
    }
}
