namespace Veldabex.BizObjects.Mail.Placeholders
{
    using Veldabex.Web.UI;
    using System;
    using System.Collections.Generic;
    using WELRODOR.Utils.DateFormatting;

    /// <summary>
    /// Formats start, end and buffer values in each recipient's language.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTimePlaceholderFiller : IPlaceholderFiller
    {
        readonly DateTime _startDate;
        readonly DateTime _endDate;
        readonly int? _bufferBefore;
        readonly int? _bufferAfter;
        readonly Func<int, String, String> _resourceLookup;
        BOTrainingAction.Training _trainingModel;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.StartDate,
            PlaceHolderKeys.EndDate,
            PlaceHolderKeys.Startdatebuffer,
            PlaceHolderKeys.Enddatebuffer
    };

        /// <summary>
        /// Creates a new <see cref="TrainingTimePlaceholderFiller"/> which fills the following
        /// placeholders.
        /// 
        /// <list type="bullet">
        /// <item><term>StartDate</term><description>The start date of the event depending on <paramref name="startDate"/> and <paramref name="resourceLookup"/>.</description></item>
        /// <item><term>EndDate</term><description>The end date of the event depending on <paramref name="endDate"/> and <paramref name="resourceLookup"/>.</description></item>
        /// <item><term>StartdateBuffer</term><description>The buffer before the event's start date. Only filled when a value for <paramref name="bufferBefore"/> is provided.</description></item>
        /// <item><term>EnddateBuffer</term><description>The buffer after the event's end date. Only filled when a value for <paramref name="bufferAfter"/> is provided.</description></item>
        /// </list>
        /// </summary>
        /// <param name="startDate">The start date of the event.</param>
        /// <param name="endDate">The end date of the event.</param>
        /// <param name="bufferBefore">The buffer before the event's start date.</param>
        /// <param name="bufferAfter">The buffer after the event's end date.</param>
        /// <param name="resourceLookup">Callback to retrieve localized resources per user.</param>
        public TrainingTimePlaceholderFiller(DateTime startDate, DateTime endDate, int? bufferBefore, int? bufferAfter, Func<int,String,String> resourceLookup)
        {
            // Only the lookup is checked. The dates are value types, and null buffers are allowed.
            if (resourceLookup == null)
            {
                throw new ArgumentNullException("resourceLookup");
            }

            _startDate = startDate;
            _endDate = endDate;
            _bufferBefore = bufferBefore;
            _bufferAfter = bufferAfter;
            _resourceLookup = resourceLookup;
        }

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Binds the recipient's language, so every resource used for this recipient comes in
            // that language.
            Func<string, string> userResourceLookup = (key) => _resourceLookup(recipient.LanguageId, key);

            DateRangeFormatOptions dateRangeFormatOptions = new Veldabex.Web.UI.Localization(userResourceLookup).ShortDateTimeFormat;

            // The end argument is null, so each date is passed to the formatter on its own, with
            // no end date.
            placeholderValues[PlaceHolderKeys.StartDate] = DateRangeFormatter.FormatDateRange(_startDate, null, dateRangeFormatOptions);
            placeholderValues[PlaceHolderKeys.EndDate] = DateRangeFormatter.FormatDateRange(_endDate, null, dateRangeFormatOptions);
            // A buffer of 15 gives "15 " followed by the localized minutes caption. A null buffer
            // gives an empty string, so the template shows nothing. A buffer of 0 still gives "0 "
            // and the caption.
            placeholderValues[PlaceHolderKeys.Startdatebuffer] = _bufferBefore.HasValue ? _bufferBefore.ToString() + " " + userResourceLookup("AdminTool.General.Caption.Minutes") : string.Empty;
            placeholderValues[PlaceHolderKeys.Enddatebuffer] = _bufferAfter.HasValue ? _bufferAfter.ToString() + " " + userResourceLookup("AdminTool.General.Caption.Minutes") : string.Empty;
        }
        #endregion
    }
}
