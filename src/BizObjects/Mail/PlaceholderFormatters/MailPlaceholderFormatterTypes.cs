using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.PlaceholderFormatters
{
    /// <summary>
    /// The kinds of placeholder formatters that <see cref="PlaceholderFormatterFactory"/> creates.
    /// </summary>
    [ComVisible(true)]
    public enum MailPlaceholderFormatterTypes
    {
        DateRangePlaceholderFormatter
    }
}
