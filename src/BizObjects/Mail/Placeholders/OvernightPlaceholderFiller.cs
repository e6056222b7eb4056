/*
 * Fills the "overnightstay" placeholder from the recipient's hotel overnight dates for the
 * training item. The text is built with the executing user's resource lookup and date-time format,
 * obtained through IActionExecutingUser for the context's ExecutingUserLogon, not with the
 * recipient's language. Failures are logged as warnings and never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.TrainingActions;

namespace Veldabex.BizObjects.Mail.Placeholders
{
    [System.Serializable()]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class OvernightPlaceholderFiller : IPlaceholderFiller
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly ITrainingActionContext _context;
        private readonly IActionExecutingUser _executingUser;

        private readonly List<string> _placeholdersFilled = new List<string>()
        {
            "overnightstay"
        };

        public List<string> PlaceholdersFilled => _placeholdersFilled;

        /// <summary>
        /// Only the context is validated; executingUser is stored without a null check.
        /// </summary>
        public OvernightPlaceholderFiller(ITrainingActionContext context, IActionExecutingUser executingUser)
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
            _executingUser = executingUser;
        }

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            try
            {
                // Set to empty first so the key exists even when no row comes back or an exception
                // is thrown later.
                placeholderValues["overnightstay"] = string.Empty;
                var dtOvernight = BOHotels.GetOvernightDateForTrainingUser(_context.ItemId, recipient.UserId);
                // Only the first row is read; any further rows are ignored.
                if (dtOvernight.Rows.Count > 0)
                {
                    // Both dates must be non-null and have non-empty text. A DBNull value converts
                    // to an empty string, so it counts as missing.
                    if (dtOvernight.Rows[0]["overnightStartDate"] != null && dtOvernight.Rows[0]["overnightStartDate"].ToString().Length > 0 &&
                        dtOvernight.Rows[0]["overnightEndDate"] != null && dtOvernight.Rows[0]["overnightEndDate"].ToString().Length > 0)
                    {
                        // The OvernightDate resource text is used as a composite format, with the
                        // start date as {0} and the end date as {1}.
                        placeholderValues["overnightstay"] = String.Format(ActionHelper.GetResourceString("AdminTool.Hotels.Caption.OvernightDate", _executingUser.UserResourceLookup(_context.ExecutingUserLogon)),
                            ActionHelper.GetUserDateTimeString(dtOvernight.Rows[0], "overnightStartDate", _executingUser.UserGetDateTimeString(_context.ExecutingUserLogon)),
                            ActionHelper.GetUserDateTimeString(dtOvernight.Rows[0], "overnightEndDate", _executingUser.UserGetDateTimeString(_context.ExecutingUserLogon)));
                    }
                    else
                    {
                        // A row with a missing date gives the localized "None" text, while no row
                        // at all leaves the value empty.
                        placeholderValues["overnightstay"] = ActionHelper.GetResourceString("AdminTool.Hotels.Caption.OvernightDate.None", _executingUser.UserResourceLookup(_context.ExecutingUserLogon));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn("Caught exception when trying to set place holder {overnightstay}", ex);
            }
        }
    }
}
