/*
 * Settable holder for an alternate mail view's MIME type and its contents.
 */
namespace Veldabex.BizObjects.Mail.ContextData
{
    public class ICSNotification
    {
        public string AlternateViewMIME { get; set; }
        public string AlternateViewContents { get; set; }
    }
}
