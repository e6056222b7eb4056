/*
 * Request data for a player token: a project id and a project key.
 */
namespace Veldabex.Core.DTO
{
    public class ThreeQPlayerTokenRequest
    {
        public int ProjectId { get; set; }

        public string ProjectKey { get; set; }
    }
}
