/*
 * Fills the title, start/end date and buffer placeholders for a training rejection mail from the
 * context's TrainingData. The title prefers TitleForLearners and falls back to Title. Dates use
 * the "TimeFormatString" resource looked up for the executing user's logon, so every recipient
 * sees the same format. Failures while formatting dates or buffers are logged as a warning instead
 * of being thrown.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.ItemBooking;
    using Veldabex.BizObjects.Mail.ContextData;
    using Veldabex.BizObjects.TrainingActions;

    [Serializable]
    class TrainingRejectPlaceholderFiller : IPlaceholderFiller
    {

        static readonly ILog log = LogManager.GetLogger(typeof(TrainingEventPlaceholderFiller));

        readonly private ITrainingActionContext _context;
        /// <summary>
        /// Not null-checked; it is used only inside the try block, so a null ends in the logged
        /// warning.
        /// </summary>
        IActionExecutingUser _executingUser;

        public List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        readonly List<string> _placeholdersFilled = new List<string>() { 
            "seminar", "startDate", "endDate", "startdatebuffer", "enddatebuffer"};

        public TrainingRejectPlaceholderFiller(ITrainingActionContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            
            // Both fields are read in FillPlaceholders, so a missing model or empty ID fails here
            // instead of during sending.
            if (context.TrainingData == null || context.ItemId == Guid.Empty)
            {
                throw new ArgumentException("The item view model or its ID were null in the context.", "context");
            }

            _context = context;
            _executingUser = executingUser;
        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Outside the try block, so a failure while reading the title propagates to the
            // caller.
            placeholderValues["seminar"] = String.IsNullOrEmpty(_context.TrainingData.TitleForLearners) ? _context.TrainingData.Title : _context.TrainingData.TitleForLearners;
            // The keys are set in order, and earlier ones survive a later failure. If EndDate has
            // no value, startDate is set while endDate and both buffers stay unset.
            try
            {                
                placeholderValues["startDate"] = _context.TrainingData.StartDate.Value.ToString(ActionHelper.GetResourceString("TimeFormatString", 
                    _executingUser.UserResourceLookup(_context.ExecutingUserLogon)));
                placeholderValues["endDate"] = _context.TrainingData.EndDate.Value.ToString(ActionHelper.GetResourceString("TimeFormatString", 
                    _executingUser.UserResourceLookup(_context.ExecutingUserLogon)));
                // A missing buffer becomes "0", not an empty string.
                placeholderValues["startdatebuffer"] = _context.TrainingData.BufferBefore.GetValueOrDefault().ToString();
                placeholderValues["enddatebuffer"] = _context.TrainingData.BufferAfter.GetValueOrDefault().ToString();
            }
            catch (Exception ex)
            {
                log.Warn(@"Caught exception when trying to set place holder {startDate}, {endDate}, {startdatebuffer}, {enddatebuffer}", ex);
            }
        }
        #endregion
    }
}
