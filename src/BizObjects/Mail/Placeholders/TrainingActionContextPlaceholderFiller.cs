/*
 * Fills the reason, expectations, item name and item type placeholders from the training action
 * context alone, with no per-recipient data. Localized texts come from an ActionExecutingUser
 * created in the constructor and looked up for the context's ExecutingUserLogon.
 */
using System;
using System.Collections.Generic;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.TrainingActions;
using Veldabex.Core.Enums;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingActionContextPlaceholderFiller : IPlaceholderFiller
    {
        private readonly ITrainingActionContext _context;
        private readonly IActionExecutingUser _executingUser;

        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "reason",
            "userExpectations",
            "itemName",
            "itemType"
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        public TrainingActionContextPlaceholderFiller(ITrainingActionContext context)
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
            // The executing user is created here instead of being passed in, unlike in the other
            // training fillers.
            _executingUser = new ActionExecutingUser();
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // A null or empty Reason is replaced by the localized no-reason text.
            placeholderValues["reason"] = string.IsNullOrEmpty(_context.Reason)
                ? _executingUser.UserResourceLookup(_context.ExecutingUserLogon)("AdminTool.Inhalt.Trainings.UserList.MailSnippet.Body.CANCEL.NoReason")
                : _context.Reason;
            // Expectations is copied as it is, so null stays null.
            placeholderValues["userExpectations"] = _context.Expectations;
            // TitleForLearners takes precedence; Title is used only when TitleForLearners is null
            // or empty.
            placeholderValues["itemName"] = string.IsNullOrEmpty(_context.TrainingData.TitleForLearners)
                ? _context.TrainingData.Title : _context.TrainingData.TitleForLearners;
            // The resource key is built by appending the string form of ItemType.Training to the
            // list prefix.
            placeholderValues["itemType"] = ActionHelper.GetResourceString("AdminTool.General.Lists.ItemType." + ItemType.Training,
                _executingUser.UserResourceLookup(_context.ExecutingUserLogon));
        }
    }
}
