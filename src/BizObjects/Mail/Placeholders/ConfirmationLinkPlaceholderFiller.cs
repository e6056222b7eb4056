/*
 * Builds a per-recipient HTML anchor for the confirmation-link placeholder of one training. The
 * constructor fixes the URL root and the training ID. Each FillPlaceholders call asks
 * BOTrainingAction.GetConfirmationLink for a URL for the recipient's user ID. It wraps that URL in
 * an anchor whose text comes from the recipient's mandator resources in the recipient's language.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;

    [System.Runtime.InteropServices.ComVisible(true)]
    public class ConfirmationLinkPlaceholderFiller : IPlaceholderFiller
    {
        /// <summary>
        /// Passed unchanged to GetConfirmationLink; unlike the training ID it is not checked, so
        /// null is accepted here.
        /// </summary>
        readonly string _urlRoot;
        readonly Guid _trainingId;

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        /// <summary>
        /// The single key reported through PlaceholdersFilled; FillPlaceholders writes this key on
        /// both of its paths.
        /// </summary>
        readonly System.Collections.Generic.List<string> _placeholdersFilled = new System.Collections.Generic.List<string>() { 
            PlaceHolderKeys.ConfirmationLink
        };

        /// <summary>
        /// Creates a new <see cref="ConfirmationLinkPlaceholderFiller"/> which fills the <see cref="PlaceHolderKeys.ConfirmationLink"/>.
        /// The placeholdervalue is retrieved from <see cref="BOTrainingAction.GetConfirmationLink"/>.
        /// </summary>
        /// <param name="urlRoot">Root url of the current application.</param>
        /// <param name="trainingId">ID of the current <see cref="BOTrainingAction.Training"/>.</param>
        public ConfirmationLinkPlaceholderFiller(String urlRoot, Guid trainingId)
        {
            // Rejecting Guid.Empty here means every later link request carries a non-empty
            // training ID.
            if (trainingId == Guid.Empty)
            {
                throw new ArgumentException("The training ID cannot be an empty guid", "trainingId");
            }

            _urlRoot = urlRoot;
            _trainingId = trainingId;
        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            String confirmationLink = BOTrainingAction.GetConfirmationLink(_urlRoot, _trainingId, recipient.UserId);

            // On a null URL the placeholder still gets a value, a fixed German error text, and the
            // mandator lookup below is skipped.
            if (confirmationLink == null)
            {
                placeholderValues[PlaceHolderKeys.ConfirmationLink] = "Fehler beim Erzeugen des Bestätigungslink! Bitte kontaktieren Sie den Support!";
                return;
            }

            // The mandator comes from the recipient, so the link text follows the recipient's
            // mandator resources and language.
            Mandator mandator = new Mandator(recipient.MandatorId);

            // The URL goes into the href exactly as returned, with no HTML encoding.
            placeholderValues[PlaceHolderKeys.ConfirmationLink] =
                String.Format(
                "<a href=\"{0}\">{1}</a>",
                confirmationLink,
                mandator.ResourceString(recipient.LanguageId, "AdminTool.Inhalt.Trainings.UserList.Mail.Body.Invitation.ConfirmText"));
        }

        #endregion
    }
}
