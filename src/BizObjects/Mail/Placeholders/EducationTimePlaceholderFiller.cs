/*
 * Fills the "creditpoints" placeholder with a duration string for the recipient. It uses the
 * recipient's own EducationTime when that is set, and otherwise the value BOCreditPoints returns
 * for the training item and user.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.TrainingActions;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EducationTimePlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingActionContext _context;

        /// <summary>
        /// Rejects a null context, null TrainingData or an empty ItemId at construction, so
        /// FillPlaceholders can use ItemId without checking it.
        /// </summary>
        public EducationTimePlaceholderFiller(ITrainingActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (context.TrainingData == null || context.ItemId == Guid.Empty)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", nameof(context));
            }

            _context = context;
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // The ?? falls back only when EducationTime is null; a value of zero is kept and
            // formatted as it is.
            var credits = recipient.EducationTime ?? BOCreditPoints.CanUserScoreItem(_context.ItemId, recipient.UserId);
            placeholderValues["creditpoints"] = CommonHelper.GetDurationString(credits, true);
        }

        private readonly List<string> _placeholdersFilled = new List<string>() { "creditpoints" };

        public List<string> PlaceholdersFilled => _placeholdersFilled;
    }
}
