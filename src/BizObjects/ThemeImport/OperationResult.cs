/*
 * Collects the outcome of an operation as a tri-state success flag plus a growing message list,
 * with each mutator returning the same instance so calls chain, as in new
 * OperationResult().AddError(text).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;

namespace Veldabex.BizObjects.ThemeImport
{
    [ComVisible(true)]
    public class OperationResult
    {
        #region Properties
        /// <summary>
        /// Null until Success, AddError or AddException is called; the last of those calls decides
        /// the value, and messages are kept either way.
        /// </summary>
        public bool? Successful { get; set; }
        public List<string> Messages
        {
            get
            {
                return _messages;
            }
        }
        #endregion

        #region Variables
        private readonly List<string> _messages = new List<string>();
        #endregion

        #region Public Methods

        public OperationResult AddException(Exception ex)
        {
            Successful = false;
            Messages.Add(ex.Message);

            // Walks the inner-exception chain, so messages run outermost first.
            Exception currentException = ex.InnerException;

            while (currentException != null)
            {
                Messages.Add(currentException.Message);

                currentException = currentException.InnerException;
            }
            return this;
        }

        public OperationResult AddError(string errorMessage)
        {
            Successful = false;
            Messages.Add(errorMessage);
            return this;
        }

        public OperationResult Success()
        {
            Successful = true;
            return this;
        }
        public string GetAllMessages(string messageSeparator = "\n")
        {
            // With the default separator, messages "a" and "b" become "a\nb".
            return string.Join(messageSeparator, Messages);
        }
        #endregion
    }
}
