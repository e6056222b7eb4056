namespace Veldabex.BizObjects.Mail.Placeholders
{
    using System.Collections.Generic;

    /// <summary>
    /// Writes one text supplied by the caller, and every recipient gets the same value.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class WbtUpdateInfoPlaceholderFiller : IPlaceholderFiller
    {
        readonly string _wbtUpdateInfo;
        readonly System.Collections.Generic.List<string> _placeholdersFilled = new System.Collections.Generic.List<string>() { 
            PlaceHolderKeys.WbtUpdateInfo
        };
        /// <summary>
        /// A null text is accepted and then written as the placeholder value.
        /// </summary>
        public WbtUpdateInfoPlaceholderFiller(string wbtUpdateInfo)
        {
            _wbtUpdateInfo = wbtUpdateInfo;            
        }
        
        public System.Collections.Generic.List<string> PlaceholdersFilled
        {
            get
            {
                return _placeholdersFilled;
            }
        }

        #region IPlaceholderFiller implementation

        /// <summary>
        /// Fills the related placeholders with data.
        /// </summary>
        /// <param name="placeholderValues">
        /// Current list of placeholder and their displayed values.
        /// </param>
        /// <param name="recipient">
        /// Data for the recipient.
        /// </param>
        public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
        {
            // Replaces any value set earlier for this key.
            placeholderValues[PlaceHolderKeys.WbtUpdateInfo] = _wbtUpdateInfo;
        }

        #endregion
    }
}
