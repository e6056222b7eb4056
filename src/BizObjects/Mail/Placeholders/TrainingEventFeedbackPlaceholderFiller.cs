/*
 * Sets the feedback placeholder to a localised HTML link to the training info page of a training
 * item. The link is only produced when the item has trainers and its training title has a test
 * attached. The link's base URL depends on the mandator and on the recipient user's instance link,
 * both read from the database. Any failure is logged as a warning and leaves the placeholder
 * unset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.TrainingActions;
using log4net;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    /// <summary>
    /// Placeholder filler for {feedback} placeholder
    /// </summary>
    [ComVisible(true)]
    public class TrainingEventFeedbackPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(TrainingEventFeedbackPlaceholderFiller));
        private readonly ITrainingActionContext _context;
        private readonly IActionExecutingUser _executingUser;
        public List<string> PlaceholdersFilled => _placeholdersFilled;

        private readonly List<string> _placeholdersFilled = new List<string>
        {
            PlaceHolderKeys.FEEDBACK
        };

        public TrainingEventFeedbackPlaceholderFiller(ITrainingActionContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // An empty ItemId is refused because it drives both the trainer lookup and the item_id
            // in the link.
            if (context.TrainingData == null || context.ItemId == System.Guid.Empty)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", "context");
            }

            _context = context;
            _executingUser = executingUser;
        }

        /// <summary>
        /// Gets the feedback link.
        /// </summary>
        /// <param name="mandatorID">The mandator ID.</param>
        /// <param name="trainingID">The training ID.</param>
        /// <param name="title">The title.</param>
        /// <param name="userId">The userid.</param>
        /// <returns>Returns the feedback link</returns>
        private string GetFeedbackLink(System.Guid mandatorID, System.Guid trainingID, string title, int userId)
        {
            Mandator mandator = BOMandator.GetMandator(mandatorID);
            // The user row's instance link column, or null when it has no value, is passed on to
            // the base URL builder.
            var instanceLink = Veldabex.DataAccess.DbUtil.GetColumnValue<string>(BOUser.Select(userId),
                BOUser.Columns.InstanceLink, null);
            string linkBaseUrl = BOLinks.GetLinkBaseUrl(mandator, instanceLink: instanceLink);
            // The query carries the training item id, the mandator's own id and type 2.
            string actionUrl = linkBaseUrl + "/" + string.Format("Desktop.aspx?room=Curriculum&subroom=TrainingInfo&item_id={0}&mandator_id={1}&type={2}", trainingID, mandator.Id, 2);

            // The label is the mandator resource with the training title substituted for its {0}
            // slot.
            return string.Format("<a href=\"{0}\">{1}</a>", actionUrl, string.Format(mandator.ResourceString("AdminTool.Inhalt.Trainings.UserList.Mail.Body.PARTICIPATION.Feedback"), title));
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            try
            {
                DataTable sessionTrainers = BOTrainers.SelectForTraining(_context.ItemId);
                DataRow trainingTitle = BOTraining.SelectTitle(_context.TrainingData.TrainingTitleId);

                // All four conditions must hold; a missing title row, no trainers or an empty
                // test_id gives an empty entry.
                if (sessionTrainers != null && sessionTrainers.Rows.Count > 0 && trainingTitle != null &&
                    WELRODOR.Utils.CommonHelper.GetGuid(trainingTitle["test_id"]) != System.Guid.Empty)
                {
                    placeholderValues[PlaceHolderKeys.FEEDBACK] = GetFeedbackLink(_context.MandatorId, _context.ItemId,
                        _context.TrainingData.Title, recipient.UserId);
                }
                else
                {
                    placeholderValues[PlaceHolderKeys.FEEDBACK] = string.Empty;
                }
            }
            catch (Exception e)
            {
				// The exception does not reach the caller, and the feedback key is not written.
				log.Warn("Caught exception when trying to set place holder {feedback}", e);
			}
        }
    }
}
