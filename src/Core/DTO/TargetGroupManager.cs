/*
 * Minimal identity of a target group manager: id, logon name and first and last name.
 */
namespace Veldabex.Core.DTO
{
    public class TargetGroupManager
    {
        public int Id { get; set; }
        public string LogonName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
