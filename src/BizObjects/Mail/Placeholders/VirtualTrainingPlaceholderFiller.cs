/*
 * Sets the virtual session link placeholder. It keeps an existing non-empty value unless
 * overwriting was requested. Otherwise it uses a link passed to the constructor, or for a virtual
 * training builds one per recipient through TrainingModelPlaceholderFiller.GetVirtualSessionLink.
 * Because it checks the dictionary first, the result depends on which fillers wrote this key
 * earlier.
 */
namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VirtualTrainingPlaceholderFiller : IPlaceholderFiller
    {
        readonly Guid _mandatorId;
        readonly int _executingUserId;
        readonly Guid _trainingId;
        readonly bool _isVirtual;
        readonly String _virtualSessionLink;
        readonly bool _doOverwriteExistingLink;

        readonly System.Collections.Generic.List<string> _placeholdersFilled = new System.Collections.Generic.List<string>() { 
                PlaceHolderKeys.VirtualSessionLink
        };

        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        public VirtualTrainingPlaceholderFiller(
            Guid mandatorId, int executingUserId,
            Guid trainingId, bool isVirtual,
            string virtualSessionLink = null, bool doOverwriteExistingLink = false)
        {
            _mandatorId = mandatorId;
            _executingUserId = executingUserId;
            _trainingId = trainingId;
            _isVirtual = isVirtual;
            _virtualSessionLink = virtualSessionLink;
            _doOverwriteExistingLink = doOverwriteExistingLink;
        }

        #region IPlaceholderFiller implementation

        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // With doOverwriteExistingLink false, a non-empty value already present is left
            // untouched.
            if (!_doOverwriteExistingLink &&
                placeholderValues.ContainsKey(PlaceHolderKeys.VirtualSessionLink) &&
                !String.IsNullOrEmpty(placeholderValues[PlaceHolderKeys.VirtualSessionLink]))
            {
                return;
            }

            // A supplied link wins regardless of isVirtual and is written for every recipient.
            if (!String.IsNullOrEmpty(_virtualSessionLink))
            {
                placeholderValues[PlaceHolderKeys.VirtualSessionLink] = _virtualSessionLink;
                return;
            }

            // A non-virtual training or a recipient ID of 0 leaves the key as it was, which may be
            // unset or empty.
            if (!_isVirtual || recipient.UserId == 0)
                return;

            // The mandator and the executing user are loaded on each call.
            Mandator mandator = BOMandator.GetMandator(_mandatorId);
            AppUser appUser = AppUser.Get(_executingUserId);

            placeholderValues[PlaceHolderKeys.VirtualSessionLink] = TrainingModelPlaceholderFiller.GetVirtualSessionLink(_trainingId, recipient.UserId, mandator, appUser);
        }

        #endregion
    }
}
