/*
 * Produces LongTermOperationHandler instances for an operation id and a user id: a read-only one,
 * or a read-writeable one that also takes the operation.
 */
using System.Runtime.InteropServices;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.VoluntaryOverride
{
    [ComVisible(true)]
    public interface ILongTermOperationHandlerFactory
    {
        LongTermOperationHandler GetReadOnlyHandler(string operationId, int userId);

        LongTermOperationHandler GetReadWriteableHandler(LongTermOperationBase operation, string operationId, int userId);
    }
}
