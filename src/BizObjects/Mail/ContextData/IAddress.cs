/*
 * Exposes a postal address as read-only street name, street number, zip code and town.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IAddress
    {
        string StreetName { get; }

        string StreetNumber { get; }

        string ZipCode { get; }

        string Town { get; }
    }
}
