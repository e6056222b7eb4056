/*
 * Adds a constructor that takes the affected user as basic details rather than an id, and chains
 * to the id-based constructor.
 */
namespace Veldabex.BizObjects.Mail
{
    using Veldabex.Core.DTO;

    public partial class RefactoredVeldabexMailMessage
    {
        // mailTemplate supports custom recipients; the affected user is given by his basic details
        public RefactoredVeldabexMailMessage(Mandator mandator, string codekey, int language_id, int? currentUser_id, UserBasicDetails affectedUserDetails, System.Guid? item_id, bool checkMailSupportsRecipientAssignment = true)
            : this(mandator, codekey, language_id, currentUser_id, affectedUserDetails?.UserId, item_id, checkMailSupportsRecipientAssignment)
        {
            // With null details, the chained constructor got a null user id and _affectedUser
            // keeps whatever it set.
            if (affectedUserDetails != null)
            {
                this._affectedUser = ConvertUserDataToRow(affectedUserDetails);
            }
        }
    }
}
