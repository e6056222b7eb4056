/*
 * Adds an item, mandator, qualification and education time to the mail context.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IRequalificationNotificationContext : ICoordinatedMailContext
    {
        string ItemName { get; }

        string MandatorName { get; }

        int EducationTime { get; }

        string Qualification { get; }

        /// <summary>
        /// The requalification date is nullable.
        /// </summary>
        DateTime? RequalificationDate { get; }
    }
}
