/*
 * Mail context for a training title that adds its Guid id, the title text and a user name to the
 * coordinated context.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public interface ITrainingTitleContext : ICoordinatedMailContext
    {
        Guid TrainintTitleId { get; }

        string Title { get; }

        string UserName { get; }
    }
}
