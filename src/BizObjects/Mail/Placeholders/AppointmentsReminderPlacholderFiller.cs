/*
 * Fills the mail placeholder dictionary for an appointment reminder from an
 * IAppointmentsReminderContext. The constructor only checks and stores the context.
 * FillPlaceholders writes the affected user's names and the appointment's title, dates,
 * description, location and both URLs into the caller's dictionary, overwriting existing keys.
 * PlaceholdersFilled names the keys this filler writes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.AttachmentGenerators;
using Veldabex.BizObjects.Mail.ContextData;

namespace Veldabex.BizObjects.Mail.Placeholders
{
  [ComVisible(true)]
  public class AppointmentsReminderPlacholderFiller : IPlaceholderFiller
  {
    private readonly IAppointmentsReminderContext _context;
    private readonly IActionExecutingUser _executingUser;
    /// <summary>
    /// Every key here is written by FillPlaceholders, except AppointmentStart and AppointmentEnd,
    /// which are written only when the context holds a value.
    /// </summary>
    private readonly List<string> _placeholdersFilled = new List<string>
            {
        PlaceHolderKeys.Lastname,
        PlaceHolderKeys.Firstname,
        PlaceHolderKeys.AppointmentTitle,
        PlaceHolderKeys.AppointmentStart,
        PlaceHolderKeys.AppointmentEnd,
        PlaceHolderKeys.AppointmentDescription,
        PlaceHolderKeys.AppointmentLocation,
              PlaceHolderKeys.AppointmentUrl,
              PlaceHolderKeys.AppointmentStarterURL
            };

    public AppointmentsReminderPlacholderFiller(IAppointmentsReminderContext context)
    {
      if (context == null)
        throw new ArgumentNullException("context");

      _context = context;
      _executingUser = new ActionExecutingUser();
    }

    public List<string> PlaceholdersFilled
    {
      // The same list instance is returned on each call, so a caller that changes it changes what
      // later callers see.
      get { return _placeholdersFilled; }
    }

    public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
    {
      // The mandator comes from the context, not the recipient; it supplies the date format
      // resource below.
      Mandator currentMandator = BOMandator.GetMandator(_context.MandatorId);

        placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUserDetails.LastName;
        placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUserDetails.FirstName;

        placeholderValues[PlaceHolderKeys.AppointmentTitle] = _context.AppointmentTitle;
        
        // A missing start leaves the key untouched: any value already in the dictionary stays, and
        // no empty string is written.
        if (_context.AppointmentStart != null)
        {
            // The ShortDateFormatString resource for the recipient's LanguageId is used as the
            // DateTime format string.
            placeholderValues[PlaceHolderKeys.AppointmentStart] = _context.AppointmentStart.Value.ToString(currentMandator.ResourceString(recipient.LanguageId, "ShortDateFormatString"));
        }

        if (_context.AppointmentEnd != null)
        {
            placeholderValues[PlaceHolderKeys.AppointmentEnd] = _context.AppointmentEnd.Value.ToString(currentMandator.ResourceString(recipient.LanguageId, "ShortDateFormatString"));
        } 

        // Copied as they are; a null in the context becomes a null dictionary value.
        placeholderValues[PlaceHolderKeys.AppointmentDescription] = _context.AppointmentDescription;
        placeholderValues[PlaceHolderKeys.AppointmentLocation] = _context.AppointmentLocation;
        placeholderValues[PlaceHolderKeys.AppointmentUrl] = _context.AppointmentUrl;
        placeholderValues[PlaceHolderKeys.AppointmentStarterURL] = _context.AppointmentStarterURL;
        
    }
  }
}
