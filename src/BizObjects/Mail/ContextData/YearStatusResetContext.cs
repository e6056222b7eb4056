/*
 * Carries item name, mandator name, education time and the item, mandator and executing user IDs
 * for a year status reset mail, with an optional send date. Values are fixed at construction,
 * apart from AffectedUserDetails. Localized text is resolved through the mandator, which is
 * fetched once on first lookup and then cached.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class YearStatusResetContext : IYearStatusResetContext, ICoordinatedMailContext
{
    private Mandator _mandator;

    /// <summary>
    /// executingUserId comes before educationTime and both are int, so swapped arguments still
    /// compile; check the order at call sites.
    /// </summary>
    public YearStatusResetContext(string itemName, Guid itemId, Guid mandatorId, string mandatorName,
        int executingUserId, int educationTime, DateTime? dateToSend = null)
    {
        ItemName = itemName;
        ItemId = itemId;
        MandatorId = mandatorId;
        MandatorName = mandatorName;
        EducationTime = educationTime;
        ExecutingUserId = executingUserId;
        DateToSend = dateToSend;
    }

    public string ItemName { get; private set; }
    public Guid ItemId { get; private set; }
    public Guid MandatorId { get; private set; }
    public string MandatorName { get; private set; }
    public int ExecutingUserId { get; private set; }
    public int EducationTime { get; private set; }
    /// <summary>
    /// Writable after construction; it stays null until a caller sets it.
    /// </summary>
    public UserBasicDetails AffectedUserDetails { get; set; }
    public DateTime? DateToSend { get; private set; }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        // The fetch happens only when the field is still null, so later lookups skip it.
        if (_mandator == null)
        {
            _mandator = BOMandator.GetMandator(MandatorId);
        }

        return _mandator.ResourceString(languageId, resourceKey);
    }
}
