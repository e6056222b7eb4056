/*
 * Renders the contact persons of one training into a single HTML block for the "contactPersons"
 * placeholder. The constructor requires a context with training data and a non-empty item ID.
 * FillPlaceholders reads the contacts for that item ID through BOTraining.GetContactPersons and
 * builds one block per row. The phone and email labels are localized through the executing user's
 * resource lookup, keyed by the context's executing user logon, so every recipient sees the same
 * labels. Blocks are separated by two line breaks, and the whole value ends with one more.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Veldabex.BizObjects.ItemBooking;
    using Veldabex.BizObjects.Mail.ContextData;
    using Veldabex.BizObjects.TrainingActions;

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ContactPersonPlaceholderFiller : IPlaceholderFiller
    {
        static readonly ILog log = LogManager.GetLogger(typeof(ContactPersonPlaceholderFiller));

        readonly private ITrainingActionContext _context;
        /// <summary>
        /// Not null-checked; FillPlaceholders calls UserResourceLookup on it only for rows that
        /// have a phone or email.
        /// </summary>
        readonly private IActionExecutingUser _executingUser;

        public List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        readonly List<string> _placeholdersFilled = new List<string>() { 
            "contactPersons"
        };

        /// <summary>
        /// Creates a new <see cref="ContactPersonPlaceholderFiller"/> which fills the following
        /// placeholders.
        /// 
        /// <list type="bullet">
        /// <item><term>contactPersons</term><description>A string which contains the contact persons defined for this training.</description></item>
        /// </list>
        /// </summary>
        /// <param name="context">The context holding the view model of the training.</param>
        /// <param name="executingUser">Object that contains all informations about the context of the execution.</param>
        public ContactPersonPlaceholderFiller(ITrainingActionContext context, IActionExecutingUser executingUser)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // FillPlaceholders queries contacts by ItemId, so an empty ID is refused at
            // construction rather than at send time.
            if (context.TrainingData == null || context.ItemId == Guid.Empty)
            {
                throw new ArgumentException("The training view model or its ID were null in the context.", "context");
            }

            _context = context;
            _executingUser = executingUser;
        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // The query runs on every call, once per recipient, and the result does not depend on
            // the recipient.
            DataTable contactPersons = BOTraining.GetContactPersons(_context.ItemId);

            // exit in case there are no contacts for this training
            if (contactPersons == null)
            {
                // With a null table the key stays unset. An empty table instead yields a lone
                // "<br/>", because string.Join over no rows returns an empty string.
                return;
            }

            // Ends each part inside a block, and doubled it separates blocks.
            var lineBreak = "<br/>";

            // Each part appears only when it is non-empty, and Name and Address count as empty
            // when they hold only spaces. Example: name "Ann", no phone, email "a@b", blank
            // address and country "DE" give "Ann<br/>" + label + ": a@b<br/>" + "DE". Country is
            // always appended, even when empty. A null Name or Address field reaches Replace and
            // raises a NullReferenceException.
            placeholderValues["contactPersons"] =
                string.Join(lineBreak + lineBreak, contactPersons.AsEnumerable().Select(contactPerson => (
                    // name
                    (string.IsNullOrEmpty(contactPerson.Field<string>("Name").Replace(" ", string.Empty)) ? string.Empty
                        : contactPerson.Field<string>("Name") + lineBreak) +

                    // phone
                    (string.IsNullOrEmpty(contactPerson.Field<string>("phone")) ? string.Empty
                        : ActionHelper.GetResourceString("MailTemplate.AdminTool.Placeholder.PhoneShort", _executingUser.UserResourceLookup(_context.ExecutingUserLogon)) + " " + contactPerson.Field<string>("phone") + lineBreak) +

                    // email
                    (string.IsNullOrEmpty(contactPerson.Field<string>("email")) ? string.Empty
                        : ActionHelper.GetResourceString("MailTemplate.AdminTool.Placeholder.eMail", _executingUser.UserResourceLookup(_context.ExecutingUserLogon)) + ": " + contactPerson.Field<string>("email") + lineBreak) +

                    // address
                    (string.IsNullOrEmpty(contactPerson.Field<string>("Address").Replace(" ", string.Empty)) ? string.Empty
                        : contactPerson.Field<string>("Address") + lineBreak) +

                    // country
                    contactPerson.Field<string>("Country")))) + lineBreak;
        }
        #endregion
    }
}
