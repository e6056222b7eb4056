/*
 * Fills the name, item and education-time placeholders for a yearly status reset mail from an
 * IYearStatusResetContext. First and last name come from the context's AffectedUserDetails, not
 * from the recipient, so every recipient sees the same person.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.Mail.ContextData;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class YearStatusResetPlaceholderFiller : IPlaceholderFiller
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ModuleItemExpirationPlaceholderFiller));

        readonly private IYearStatusResetContext _context;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.Lastname,
            PlaceHolderKeys.Firstname,
            PlaceHolderKeys.ItemName,
            PlaceHolderKeys.EducationTime
    };

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        public YearStatusResetPlaceholderFiller(IYearStatusResetContext context)
        {
            // Only a null context is refused. AffectedUserDetails is dereferenced in
            // FillPlaceholders without a check, so a null there throws during filling.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            else
            {
                _context = context;
            }

        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {

            Mandator recipientMandator = BOMandator.GetMandator(_context.MandatorId);

            // The names are copied as they are; null stays null.
            placeholderValues[PlaceHolderKeys.Lastname] = _context.AffectedUserDetails.LastName;
            placeholderValues[PlaceHolderKeys.Firstname] = _context.AffectedUserDetails.FirstName;
            placeholderValues[PlaceHolderKeys.ItemName] =  _context.ItemName;
            // The education time is turned into text by CommonHelper.GetDurationString, unlike the
            // other values, which are copied.
            placeholderValues[PlaceHolderKeys.EducationTime] = WELRODOR.Utils.CommonHelper.GetDurationString(_context.EducationTime, true);
        }
        #endregion
    }
}
