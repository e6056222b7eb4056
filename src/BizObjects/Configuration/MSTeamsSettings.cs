using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Configuration
{
    /// <summary>
    /// The MS Teams settings of a mandator (settings "Features.MSTeams.*"): the Azure application and the technical user
    /// that owns the meetings and chats Veldabex creates.
    /// </summary>
    [ComVisible(true)]
    public class MSTeamsSettings
    {
        private const string SettingPrefix = "Features.MSTeams.";

        private readonly Func<string, string> _getSetting;

        /// <param name="getSetting">Looks up a setting by its name (e.g. <c>Mandator.GetSetting</c>); null when it is not set.</param>
        public MSTeamsSettings(Func<string, string> getSetting)
        {
            if (getSetting == null)
            {
                throw new ArgumentNullException(nameof(getSetting));
            }
            _getSetting = getSetting;
            OnlineMeetingDefaults = new MsTeamsOnlineMeetingDefaultSettings(name => getSetting(SettingPrefix + "OnlineMeetingDefaults." + name));
        }

        /// <summary>
        /// The settings every online meeting gets.
        /// </summary>
        public MsTeamsOnlineMeetingDefaultSettings OnlineMeetingDefaults { get; }

        /// <summary>
        /// The Azure AD id of the technical user.
        /// </summary>
        public string TechnicalUserId()
        {
            return Setting("TechnicalUserId");
        }

        /// <summary>
        /// The Azure AD tenant.
        /// </summary>
        public string TenantId()
        {
            return Setting("TenantId");
        }

        /// <summary>
        /// The address of the sign-in (Azure AD instance) the application signs in at, e.g. "https://localhost:44321/";
        /// null when not set: Azure AD (https://login.microsoftonline.com/).
        /// </summary>
        public string AuthorityHost()
        {
            return Setting("AuthorityHost");
        }

        /// <summary>
        /// The client id of the Azure application.
        /// </summary>
        public string ClientId()
        {
            return Setting("ClientId");
        }

        /// <summary>
        /// The client secret of the Azure application.
        /// </summary>
        public string ClientSecret()
        {
            return Setting("ClientSecret");
        }

        private string Setting(string name)
        {
            var value = _getSetting(SettingPrefix + name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
