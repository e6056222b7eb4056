/*
 * Carries item rating details for a rating mail. There are two constructors: the full one takes
 * rating categories, item type and overall stars, and the short one takes only a link, name and
 * mandator, leaving those three values null. Values live in readonly fields exposed through
 * getters. ExecutingUserId and DateToSend are set by neither constructor, so they read 0 and null.
 * The mandator for resource text is loaded on first lookup.
 */
using System;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mail.ContextData;

[ComVisible(true)]
public class UserRatingContext : IUserRatingContext, ICoordinatedMailContext
{
    private readonly string _userItemRatingCategories;
    private readonly string _itemName;
    private readonly string _itemType;
    private readonly string _overallRatingStars;
    private readonly Guid _mandatorId;
    private readonly string _itemRatingLink;
    private readonly Guid? _contextId;
    private readonly Guid _itemId;
    /// <summary>
    /// Not readonly, yet nothing in this class assigns it, so it stays 0.
    /// </summary>
    private int _executingUserId;
    private DateTime? _dateToSend;
    private Mandator _mandator;

    public UserRatingContext(string userItemRatingCategories, string itemName, string itemType,
        string overallRatingStars, Guid mandatorId,
        string itemRatingLink = null, Guid? contextId = null, UserBasicDetails affectedUserDetails = null,
        Guid? itemId = null)
    {
        _userItemRatingCategories = userItemRatingCategories;
        _itemName = itemName;
        _itemType = itemType;
        _overallRatingStars = overallRatingStars;
        _mandatorId = mandatorId;
        _itemRatingLink = itemRatingLink;
        _contextId = contextId;
        AffectedUserDetails = affectedUserDetails;
        // A missing item ID is stored as Guid.Empty, so ItemId can stay non-nullable while
        // ContextId stays nullable.
        _itemId = itemId ?? Guid.Empty;
    }

    /// <summary>
    /// Short form for mails that only link to the rating; UserItemRatingCategories, ItemType and
    /// OverallRatingStars stay null.
    /// </summary>
    public UserRatingContext(string itemRatingLink, string itemName, Guid mandatorId, Guid? contextId = null,
        UserBasicDetails affectedUserDetails = null, Guid? itemId = null)
    {
        _itemRatingLink = itemRatingLink;
        _itemName = itemName;
        _contextId = contextId;
        AffectedUserDetails = affectedUserDetails;
        _mandatorId = mandatorId;
        // Same Guid.Empty fallback as the full constructor.
        _itemId = itemId ?? Guid.Empty;
    }

    public string UserItemRatingCategories => _userItemRatingCategories;
    public string ItemName => _itemName;
    public string ItemType => _itemType;
    public string OverallRatingStars => _overallRatingStars;
    public Guid MandatorId => _mandatorId;
    public string ItemRatingLink => _itemRatingLink;
    public Guid? ContextId => _contextId;
    public Guid ItemId => _itemId;
    public int ExecutingUserId => _executingUserId;
    public DateTime? DateToSend => _dateToSend;

    /// <summary>
    /// Set by either constructor when given, and also writable afterwards.
    /// </summary>
    public UserBasicDetails AffectedUserDetails { get; set; }

    public string ResourceLookup(int languageId, string resourceKey)
    {
        // Fetched once, then reused for each lookup.
        if (_mandator == null)
        {
            _mandator = BOMandator.GetMandator(MandatorId);
        }

        return _mandator.ResourceString(languageId, resourceKey);
    }
}
