using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
  /// <summary>
  /// The placeholder filler provide the HUB post notification with the HUB posting placeholders.
  /// </summary>
  [ComVisible(true)]
  public class DataExchangePlaceholderFiller : IPlaceholderFiller
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(DataExchangePlaceholderFiller));
    private readonly IDataExchangeContext _context;

    /// <summary>
    /// Eleven keys here, matching the eleven assignments in FillPlaceholders; keep both in step.
    /// </summary>
    private readonly List<string> _placeholdersFilled = new List<string>
          {
            PlaceHolderKeys.AreaLink,
            PlaceHolderKeys.AreaLinkExternal,
            PlaceHolderKeys.AreaTitle,
            PlaceHolderKeys.CreatorFirstname,
            PlaceHolderKeys.CreatorLastname,
            PlaceHolderKeys.Firstname,
            PlaceHolderKeys.Lastname,
            PlaceHolderKeys.PostingLink,
            PlaceHolderKeys.PostingLinkExternal,
            PlaceHolderKeys.PostingTitle,
            PlaceHolderKeys.User
          };

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="context">IDataExchangeContext</param>
    public DataExchangePlaceholderFiller(IDataExchangeContext context)
    {
      // Only the context and its two users are checked; a null AreaLinkData or PostingLinkData
      // throws later in FillPlaceholders.
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      if (context.CurrentUser == null || context.AffectedUser == null)
      {
        throw new ArgumentException("The executing user or affected user were null in the context.", "context");
      }

      _context = context;
    }

    /// <summary>
    /// This method can be queried to find out what placeholders are filled by this filler
    /// </summary>
    /// <remarks>This is mainly to be used for testing from the outside - to provide the test
    /// cases with the list of placeholders</remarks>
    public List<String> PlaceholdersFilled
    {
      get { return _placeholdersFilled; }
    }

    /// <summary>
    /// Given a placeholder value dictionary, fill it with the value replacements
    /// </summary>
    /// <param name="placeholderValues">A dictionary that to be filled with placeholder values</param>
    /// <param name="recipient">The recipient data</param>
    public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
    {
      // Replace placeholders for the HUB area
      placeholderValues[PlaceHolderKeys.AreaLink] = _context.AreaLinkData.Link;
      // Internal and external links are separate values; both are filled so a template can use
      // either.
      placeholderValues[PlaceHolderKeys.AreaLinkExternal] = _context.AreaLinkData.LinkExternal;
      placeholderValues[PlaceHolderKeys.AreaTitle] = _context.AreaLinkData.Title;

      // Replace placeholders of the current user
      placeholderValues[PlaceHolderKeys.User] = _context.CurrentUser.Username;

      // Creator
      placeholderValues[PlaceHolderKeys.CreatorFirstname] = _context.CurrentUser.Firstname;
      // CurrentUser supplies both the User key and the creator names, so the executing user is
      // treated as the creator.
      placeholderValues[PlaceHolderKeys.CreatorLastname] = _context.CurrentUser.Lastname;

      // Receiver of the notification
      placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
      // Firstname and Lastname are the receiver's (AffectedUser), not the creator's.
      placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;

      // Replace the placeholders directing to posting in the HUB
      placeholderValues[PlaceHolderKeys.PostingLink] = _context.PostingLinkData.Link;
      placeholderValues[PlaceHolderKeys.PostingLinkExternal] = _context.PostingLinkData.LinkExternal;
      placeholderValues[PlaceHolderKeys.PostingTitle] = _context.PostingLinkData.Title;
    }
  }
}
