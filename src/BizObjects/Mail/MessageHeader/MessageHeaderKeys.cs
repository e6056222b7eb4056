/*
 * Header keys; each Description is the header name that GetDescription returns for that key.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.MessageHeader
{
    [ComVisible(true)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual)]
    public enum MessageHeaderKeys
    {
        [Description("Sensitivity")]
        Sensitivity
    }    
}
