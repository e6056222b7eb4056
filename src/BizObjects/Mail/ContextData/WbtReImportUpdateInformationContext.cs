/*
 * Holds an item name and the WbtUpdateInfo text for a re-import update mail, plus item, mandator
 * and executing user IDs. Unlike the other contexts here, it exposes the lazily loaded mandator as
 * a public Mandator property, and ResourceLookup reads through that property, so both share one
 * cached instance.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class WbtReImportUpdateInformationContext : IWbtReImportUpdateInformationContext, ICoordinatedMailContext
{
    private Mandator _mandator;

    /// <summary>
    /// There is no send-date parameter, and DateToSend is not assigned anywhere here, so it stays
    /// null.
    /// </summary>
    public WbtReImportUpdateInformationContext(string itemName, string wbtUpdateInfo, Guid itemId, Guid mandatorId,
        int executingUserId)
    {
        ItemName = itemName;
        WbtUpdateInfo = wbtUpdateInfo;
        MandatorId = mandatorId;
        ItemId = itemId;
        ExecutingUserId = executingUserId;
    }

    public string ItemName { get; private set; }
    public string WbtUpdateInfo { get; private set; }
    public Guid ItemId { get; private set; }
    public Guid MandatorId { get; private set; }
    public int ExecutingUserId { get; private set; }
    public Mandator Mandator
    {
        // The first read fetches by MandatorId; later reads, including those from ResourceLookup,
        // return the same object.
        get
        {
            if (_mandator == null)
            {
                _mandator = BOMandator.GetMandator(MandatorId);
            }

            return _mandator;
        }
    }

    /// <summary>
    /// Not set by the constructor; callers assign it when needed.
    /// </summary>
    public UserBasicDetails AffectedUserDetails { get; set; }
    public DateTime? DateToSend { get; private set; }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        return Mandator.ResourceString(languageId, resourceKey);
    }
}
