using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.MessageHeader
{
    /// <summary>
    /// Both separators are Unicode private-use characters, so ordinary header keys and values are
    /// unlikely to contain them.
    /// </summary>
    [ComVisible(true)]
    public static class MailMessageKeys
    {
        /// <summary>
        /// constant containing the key value splitter
        /// </summary>
        public static readonly char KeyValueSplitter = '\uE001';

        /// <summary>
        /// constant containing the key value delimiter
        /// </summary>
        public static readonly char KeyValueDelimiter = '\uE000';
    }   
}
