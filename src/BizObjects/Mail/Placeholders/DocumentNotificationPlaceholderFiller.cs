using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
  /// <summary>
  /// The placeholder filler provide the Document notification with the Document placeholders.
  /// </summary>
  [ComVisible(true)]
  public class DocumentNotificationPlaceholderFiller : IPlaceholderFiller
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(DocumentNotificationPlaceholderFiller));
    private readonly IDocumentContext _context;

    /// <summary>
    /// Four keys, each copied straight from the context with no lookup or formatting.
    /// </summary>
    private readonly List<string> _placeholdersFilled = new List<string>
          {
        PlaceHolderKeys.Firstname,
        PlaceHolderKeys.Lastname,
        PlaceHolderKeys.ItemName,
            PlaceHolderKeys.User
          };

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="context">IDocumentContext</param>
    public DocumentNotificationPlaceholderFiller(IDocumentContext context)
    {
      // Only the context is checked; null string fields on it are written as null values.
      if (context == null)
        throw new ArgumentNullException("context");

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
      // Replace placeholders from the document context
      placeholderValues[PlaceHolderKeys.Firstname] = _context.Firstname;
      placeholderValues[PlaceHolderKeys.Lastname] = _context.Lastname;
      placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemName;
      // User comes from the context's own string, not from the recipient.
      placeholderValues[PlaceHolderKeys.User] = _context.User;
    }
  }
}
