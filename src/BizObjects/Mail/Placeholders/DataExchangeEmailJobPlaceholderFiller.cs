using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
  /// <summary>
  /// The placeholder filler provide the data exchange e-mail job notification with its entry placeholders.
  /// </summary>
  [ComVisible(true)]
  public class DataExchangeEmailJobPlaceholderFiller : IPlaceholderFiller
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(DataExchangeEmailJobPlaceholderFiller));
    private readonly IDataExchangeContext _context;

    private readonly List<string> _placeholdersFilled = new List<string>
          {
            PlaceHolderKeys.Firstname,
            PlaceHolderKeys.Lastname,
            PlaceHolderKeys.Today,
            PlaceHolderKeys.NewEntries,
            PlaceHolderKeys.ModifiedEntries,
            PlaceHolderKeys.Timestamp,
            PlaceHolderKeys.User
          };

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="context">IDataExchangeContext</param>
    public DataExchangeEmailJobPlaceholderFiller(IDataExchangeContext context)
    {
      // A null context throws ArgumentNullException; a context lacking either user throws
      // ArgumentException, both naming "context".
      if (context == null)
        throw new ArgumentNullException("context");

      // Both users are checked because FillPlaceholders dereferences them; EntryStamp is not
      // checked, so a null one throws only when filling.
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
      // Replace placeholders of the current user
      placeholderValues[PlaceHolderKeys.User] = _context.CurrentUser.Username;

      // Receiver of the notification
      placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUser.Firstname;
      placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUser.Lastname;
      // EntryStamp values go in exactly as given; no formatting for the recipient's language
      // happens here.
      placeholderValues[PlaceHolderKeys.Today] = _context.EntryStamp.Today;
      placeholderValues[PlaceHolderKeys.NewEntries] = _context.EntryStamp.NewEntries;
      placeholderValues[PlaceHolderKeys.ModifiedEntries] = _context.EntryStamp.ModifiedEntries;
      placeholderValues[PlaceHolderKeys.Timestamp] = _context.EntryStamp.Timestamp;

    }
  }
}
