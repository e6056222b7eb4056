/*
 * Fills the benefit, contents, participants and target placeholders from the training's title
 * record, selected by TrainingTitleId. The "benefit" key takes its text from the "objective"
 * column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitlePlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingActionContext _context;
        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "benefit",
            "contents",
            "participants",
            "target"
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        /// <summary>
        /// The context checks match those of the other training fillers; only
        /// TrainingData.TrainingTitleId is used later.
        /// </summary>
        public TrainingTitlePlaceholderFiller(ITrainingActionContext context)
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
            DataRow drTitle = BOTraining.SelectTitle(_context.TrainingData.TrainingTitleId, null);
            // With no title row the method returns without writing, so the four keys keep any
            // earlier values or stay absent.
            if (drTitle == null) return;

            // ToString turns a DBNull column into an empty string, not null.
            placeholderValues["benefit"] = drTitle["objective"].ToString();
            placeholderValues["contents"] = drTitle["contents"].ToString();
            placeholderValues["participants"] = drTitle["participants"].ToString();
            placeholderValues["target"] = drTitle["target"].ToString();
        }
    }
}
