/*
 * Turns a variable list of arguments into a placeholder's text for the given language id.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.PlaceholderFormatters
{
    [ComVisible(true)]
    public interface IPlaceholderFormatter
    {
        string FormatPlaceholderValue(int languageId, params object[] args);
    }
}
