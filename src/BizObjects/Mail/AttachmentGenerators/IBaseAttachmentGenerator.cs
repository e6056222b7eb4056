/*
 * Declares one method that maps a message string to a list of attachment Guids.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.AttachmentGenerators
{
    [ComVisible(true)]
    public interface IBaseAttachmentGenerator
    {
        List<Guid> GetAttachmentIDs(string message);
    }
}
