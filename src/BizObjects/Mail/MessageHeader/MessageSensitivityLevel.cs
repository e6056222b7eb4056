using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.MessageHeader
{
    /// <summary>
    /// The value of a mail's "Sensitivity" header (stored per mail template as an int); the description is the header value.
    /// </summary>
    [ComVisible(true)]
    [TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual)]
    public enum MessageSensitivityLevel
    {
        [Description("Normal")]
        Normal = 0,
        [Description("Personal")]
        Personal = 1,
        [Description("Private")]
        Private = 2,
        [Description("Company-Confidential")]
        CompanyConfidential = 3
    }
}
