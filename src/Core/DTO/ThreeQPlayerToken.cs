/*
 * A player token made of a Unix timestamp and a key string.
 */
namespace Veldabex.Core.DTO
{
    public class ThreeQPlayerToken
    {
        public long UnixTimestamp { get; set; }

        public string Key { get; set; }
    }
}
