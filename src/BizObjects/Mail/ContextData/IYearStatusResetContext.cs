/*
 * Mail context that carries an item name, a mandator name and an integer education time.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IYearStatusResetContext : ICoordinatedMailContext
    {
        string ItemName { get; }

        string MandatorName { get; }

        int EducationTime { get; }
    }
}
