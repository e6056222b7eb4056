/*
 * Fills an item name and the start and end dates of a certification period into the mail
 * placeholder dictionary. The values come either from a CalendarYearlyBeginContext or straight
 * from constructor arguments, and are held in private fields until FillPlaceholders runs. That
 * method builds a localization object from the recipient's mandator and language. It formats each
 * present date with its short date-only format and writes an empty string for a missing date.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;
using log4net;
#endregion


namespace Veldabex.BizObjects.Mail.Placeholders
{
  [ComVisible(true)]
  public class CalendarYearlyCertificationPlaceholderFiller : IPlaceholderFiller
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(CalendarYearlyCertificationPlaceholderFiller));
    private string _itemName;
    private DateTime? _startOfCertification;
    private DateTime? _endOfCertification;


    private readonly List<string> _placeholdersFilled = new List<string>
            {
        PlaceHolderKeys.ItemName,
        PlaceHolderKeys.StartOfCertification,
        PlaceHolderKeys.EndOfCertification
            };

    #region Constructors

    // Constructor to get CalendarBeginOfYears from queue context
    public CalendarYearlyCertificationPlaceholderFiller(CalendarYearlyBeginContext context)
    {
      // Only this constructor rejects null; the parameter constructor accepts any values,
      // including a null item name.
      if (context == null)
        throw new ArgumentNullException("context");

      // Values are read from the context now, so later reassignment of the context's properties
      // does not reach this filler.
      _itemName = context.ItemName;
      _startOfCertification = context.StartOfCertification;
      _endOfCertification = context.EndOfCertification;

    }


    // Constructor to get CalendarBeginOfYears from params
    public CalendarYearlyCertificationPlaceholderFiller(string itemName, DateTime? startOfCertification, DateTime? endOfCertification)
    {      
      _itemName = itemName;
      _startOfCertification = startOfCertification;
      _endOfCertification =endOfCertification;

    }




    #endregion
    
    public List<string> PlaceholdersFilled
    {
      get { return _placeholdersFilled; }
    }

    public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
    {
      // Written before the mandator lookup, so this key is set even if that lookup throws.
      placeholderValues[PlaceHolderKeys.ItemName] = _itemName;

      // Unlike the appointment reminder filler, the mandator is taken from the recipient rather
      // than from a context.
      Mandator currentMandator = BOMandator.GetMandator(recipient.MandatorId);
      // The mandator's ResourceString is handed in as the lookup delegate, bound to the
      // recipient's LanguageId; the module supplies ShortDateOnlyFormat below.
      Veldabex.Web.UI.Localization _LocalizationModule =
        new Veldabex.Web.UI.Localization(recipient.LanguageId,
          new Func<int, string, string>(currentMandator.ResourceString));

      // The date goes to FormatDateRange as the range start, with a null end, in
      // ShortDateOnlyFormat. A null date writes an empty string, so this key is always present
      // after the call.
      placeholderValues[PlaceHolderKeys.StartOfCertification] = (_startOfCertification != null)
            ? WELRODOR.Utils.DateFormatting.DateRangeFormatter.FormatDateRange(
                    _startOfCertification,
                    null,
                    _LocalizationModule.ShortDateOnlyFormat)
            : string.Empty;

      // Handled independently of the start date: either one may be empty while the other is set.
      placeholderValues[PlaceHolderKeys.EndOfCertification] = (_endOfCertification != null)
            ? WELRODOR.Utils.DateFormatting.DateRangeFormatter.FormatDateRange(
              _endOfCertification,
              null,
              _LocalizationModule.ShortDateOnlyFormat)
            : string.Empty;

    }

  }
}
