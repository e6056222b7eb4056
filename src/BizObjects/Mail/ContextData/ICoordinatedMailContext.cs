using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData
{
    /// <summary>
    /// The data every coordinated mail is built from: mandator, item, executing and affected user, send date and the mandator's resources.
    /// </summary>
    [ComVisible(true)]
    public interface ICoordinatedMailContext
    {
        Guid MandatorId { get; }

        Guid ItemId { get; }

        int ExecutingUserId { get; }

        UserBasicDetails AffectedUserDetails { get; set; }

        DateTime? DateToSend { get; }

        string ResourceLookup(int languageId, string resourceKey);
    }
}
