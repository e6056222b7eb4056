namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Veldabex.BizObjects.ItemBooking;

    [Serializable]
    class UserOrderingContentPlaceholderFiller : IPlaceholderFiller
    {
        private readonly IActionExecutingUser _executingUser;

        readonly List<string> _placeholdersFilled = new List<string>() { 
            "user", "logonname", "Mandator.Name"
    };

        /// <summary>
        /// Creates a new <see cref="UserOrderingContentPlaceholderFiller"/> which fills the following
        /// placeholders.
        /// 
        /// <list type="bullet">
        /// <item><term>user</term><description>A string which contains the recipient's name.</description></item>
        /// </list>
        /// </summary>
        /// <param name="executingUser">Object that contains all informations about the context of the execution.</param>
        public UserOrderingContentPlaceholderFiller(IActionExecutingUser executingUser)
        {
            // Required because the mandator name is resolved through this object.
            if (executingUser == null)
            {
                throw new ArgumentNullException("executingUser");
            }

            _executingUser = executingUser;
        }

        public List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Null or empty parts are dropped so no stray space appears. "Ann" and "Lee" give "Ann
            // Lee", only "Lee" gives "Lee", and no name gives "".
            placeholderValues["user"] = string.Join(" ", new[] { recipient.FirstName, recipient.LastName }.Where(s => !string.IsNullOrEmpty(s)));
            placeholderValues["logonname"] = recipient.Logon;
            // The mandator is the recipient's, not the executing user's.
            placeholderValues["Mandator.Name"] = _executingUser.ActionMandator(recipient.MandatorId).Name;
        }
    }
}
