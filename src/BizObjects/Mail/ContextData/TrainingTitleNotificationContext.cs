/*
 * Holds the seminar name and a tag for a training title mail, plus the item, mandator and
 * executing user IDs and an optional send date. Localized text comes from the mandator, which is
 * fetched on the first ResourceLookup call and cached for the rest of the context's life.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class TrainingTitleNotificationContext : ITrainingTitleNotificationContext, ICoordinatedMailContext
{
    private Mandator _mandator;

    public TrainingTitleNotificationContext(string seminar, string tag, Guid itemId, Guid mandatorId,
        int executingUserId, DateTime? dateToSend = null)
    {
        Seminar = seminar;
        Tag = tag;
        ItemId = itemId;
        MandatorId = mandatorId;
        ExecutingUserId = executingUserId;
        DateToSend = dateToSend;
    }

    public string Seminar { get; private set; }
    public string Tag { get; private set; }
    public Guid ItemId { get; private set; }
    public Guid MandatorId { get; private set; }
    public int ExecutingUserId { get; private set; }
    /// <summary>
    /// Left null by the constructor; callers assign it after construction.
    /// </summary>
    public UserBasicDetails AffectedUserDetails { get; set; }
    public DateTime? DateToSend { get; private set; }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        // A null field means not fetched yet; once fetched, the mandator is reused for every
        // language and key.
        if (_mandator == null)
        {
            _mandator = BOMandator.GetMandator(MandatorId);
        }

        return _mandator.ResourceString(languageId, resourceKey);
    }
}
