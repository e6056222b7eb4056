/*
 * Copies the training title and the user name from an ITrainingTitleContext into the Seminar and
 * Username placeholders. The constructor requires a context with a non-empty TrainintTitleId.
 * FillPlaceholders ignores the recipient, so every recipient gets the same two values.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using Veldabex.BizObjects.ItemBooking;
    using Veldabex.BizObjects.Mail.ContextData;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingTitleModelPlaceholderFiller : IPlaceholderFiller
    {
        private ITrainingTitleContext _context;
        IActionExecutingUser _executingUser;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            PlaceHolderKeys.Seminar,
            PlaceHolderKeys.Username
    };

        /// <summary>
        /// Creates a new <see cref="TrainingTitleModelPlaceholderFiller"/> which fills the following
        /// placeholders.
        /// 
        /// <list type="bullet">
        /// <item><term>Seminar</term><description>The seminar title</description></item>
        /// <item><term>Username</term><description>The username</description></item>
        /// </list>
        /// </summary>
        /// <param name="context">The context from which to read the values.</param>
        /// <param name="executingUser">The executing user.</param>
        public TrainingTitleModelPlaceholderFiller(ITrainingTitleContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Only the ID is checked; Title and UserName may still be null and are then written as
            // null.
            if (context.TrainintTitleId == Guid.Empty)
            {
                throw new ArgumentException("The training title view model or its ID were null in the context.", "context");
            }

            _context = context;
            _executingUser = executingUser;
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
            // Existing values for these two keys are overwritten on each call.
            placeholderValues[PlaceHolderKeys.Seminar] = _context.Title;
            placeholderValues[PlaceHolderKeys.Username] = _context.UserName;
        }

        #endregion
    }
}
