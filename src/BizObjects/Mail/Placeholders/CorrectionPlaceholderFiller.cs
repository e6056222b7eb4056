using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
  /// <summary>
  ///             ItemCorrection item properties:
  ///             ItemName
  ///             ItemType
  ///             Reason
  ///             CorrectionDate
  ///             CorrectorName
  ///             ActionType
  /// </summary>
  [ComVisible(true)]
  public class CorrectionPlaceholderFiller : IPlaceholderFiller
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(CorrectionPlaceholderFiller));
    private readonly ICorrectionContext _context;

    private readonly List<string> _placeholdersFilled = new List<string>
          {
        PlaceHolderKeys.ItemName,
        PlaceHolderKeys.ItemType,
        PlaceHolderKeys.Reason,
        PlaceHolderKeys.Date,
        PlaceHolderKeys.UserName,
        PlaceHolderKeys.Lastname,
        PlaceHolderKeys.Firstname,
        PlaceHolderKeys.ActionType
      };

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">ICorrectionContext</param>
    public CorrectionPlaceholderFiller(ICorrectionContext context)
    {
      // UserToNotify and ItemCorrection are checked here so FillPlaceholders can dereference them
      // freely; any of the three missing throws ArgumentNullException naming "context".
      if (context == null || context.UserToNotify == null || context.ItemCorrection == null)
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
    /// <remarks>Possible values to put in the dictionary for placeholder replacement:
    ///             ItemCorrection item properties:
    ///             ItemName
    ///             ItemType
    ///             Reason
    ///             CorrectionDate
    ///             CorrectorName
    ///             ActionType
    /// </remarks>
    public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
    {
      // Replace placeholders
      placeholderValues[PlaceHolderKeys.ItemName] = _context.ItemCorrection.ItemName;
      // All ItemCorrection strings are copied as given, with no formatting for the recipient.
      placeholderValues[PlaceHolderKeys.ItemType] = _context.ItemCorrection.ItemType;
      placeholderValues[PlaceHolderKeys.Reason] = _context.ItemCorrection.Reason;
      // ToShortDateString uses the current thread culture, not the recipient's language.
      placeholderValues[PlaceHolderKeys.Date] = _context.ItemCorrection.CorrectionDate.ToShortDateString();
      // UserName carries the corrector's name, while Lastname and Firstname below are those of the
      // notified user.
      placeholderValues[PlaceHolderKeys.UserName] = _context.ItemCorrection.CorrectorName;
      placeholderValues[PlaceHolderKeys.Lastname] = _context.UserToNotify.Lastname;
      placeholderValues[PlaceHolderKeys.Firstname] = _context.UserToNotify.Firstname;
      placeholderValues[PlaceHolderKeys.ActionType] = _context.ItemCorrection.ActionType;
    }
  }
}
