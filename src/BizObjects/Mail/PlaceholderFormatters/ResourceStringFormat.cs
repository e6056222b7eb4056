using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.PlaceholderFormatters
{
    /// <summary>
    /// Looks up the resource <paramref name="key"/> in the language <paramref name="languageId"/> and formats it with <paramref name="args"/>
    /// (as <see cref="Mandator.ResourceStringFormat(int, string, object[])"/> does).
    /// </summary>
    [ComVisible(true)]
    public delegate string ResourceStringFormat(int languageId, string key, params object[] args);
}
