/*
 * Fills the participants-list placeholder with an HTML list of users of one training.
 * FillPlaceholders does nothing when the context has no TrainingId. Otherwise GetParticipantList
 * queries BOTraining.GetTrainingEventUserList as the executing user in the context's mandator. It
 * formats each returned row through a localized entry template.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using Veldabex.BizObjects.Mail.ContextData;
    using Veldabex.BizObjects.TrainingActions;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class TrainingParticipantsPlaceholderFiller : IPlaceholderFiller
    {
        readonly private ITrainingActionContext _context;

        readonly private System.Collections.Generic.List<string> _placeholdersFilled = new System.Collections.Generic.List<string>() { 
                PlaceHolderKeys.ParticipantsList
        };

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        public TrainingParticipantsPlaceholderFiller(ITrainingActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            else
            {
                _context = context;
            }
        }

        public void FillPlaceholders(System.Collections.Generic.Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Without a training ID the key stays unset.
            if (_context.TrainingId != null)
            {
                placeholderValues[PlaceHolderKeys.ParticipantsList] = GetParticipantList(_context.TrainingId.Value);
            }
        }

        private string GetParticipantList(System.Guid trainingId)
        {
            Mandator mandator = BOMandator.GetMandator(_context.MandatorId);
            AppUser appUser = AppUser.Get(_context.ExecutingUserId);
            // Only there to satisfy the ref total-rows parameter; the table is what gets used.
            int dummy = 0;
            // Foreign mandators are included according to the mandator's TrainingsMultiMandator
            // setting. The training status filter is one fixed code, and the other filters are
            // All, true or null as passed.
            DataTable userList = BOTraining.GetTrainingEventUserList(
                appUser, // csUser
                mandator.Id, // mandatorId
                mandator.TrainingsMultiMandator, // includeForeignMandators
                trainingId, // trainingId
                null, // userNameFilter
                null, // userEmailFilter
                BOTraining.EmailFilterValues.All, // emailFilter
                BOTraining.BookingFilterValues.All, // bookingFilter
                new List<int>(new int[] { 82 }), // trainingStatusFilter
                null, // trainingStatusFilterString
                BOTraining.PreconditionFilterValues.All, // preconditionFilter
                BOTraining.AttendanceFilterValues.All, // attendanceFilter
                BOTraining.CreditpointsFilterValues.All, // creditpointsFilter
                BOTraining.CertificateFilterValues.All, // certificateFilter
                BOTraining.ExpectationFilterValues.All,
                WELRODOR.Utils.Enumerations.YesNo.All,
                true, //Item Status filter for certified training
                null, // additionalStatusFilter
                null, // statusFilter
                null, // statusFilterString
                null, // additionalFieldFilter
                0, // startRow
                1, // resultsPerPage
                int.MaxValue, // maxResults
                ref dummy); // totalNumberOfRows

            // With no rows the method returns null, so the placeholder is set to null rather than
            // to an empty string.
            if (userList.Rows.Count == 0) return null;

            StringBuilder result = new StringBuilder();

            foreach (DataRow row in userList.Rows)
            {
                // Formats "firstname lastname" through the executing user's resources, not the
                // recipient's. Each entry is followed by "<br>\n", so two rows give two entries,
                // each on its own line.
                result.Append(appUser.ResourceStringFormat("AdminTool.Inhalt.Trainings.UserList.WAS_PRESENT.Admin.ParticipantsListEntry", row["firstname"].ToString() + " " + row["lastname"].ToString()));
                result.Append("<br>\n");
            }
            return result.ToString();
        }
    }
}
