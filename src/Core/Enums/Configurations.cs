/*
 * Defines the string keys for the Azure AD group sync settings, including the keys for the user
 * and group delta tokens.
 */
namespace Veldabex.Core.Enums
{
    public class Configurations
    {

        #region Azure AD Group Sync
        public const string AzureSyncAppId = "AzureSyncAppId";
        public const string AzureTenantId = "AzureTenantId";
        public const string AzureDomain = "AzureDomain";
        public const string AzureSigningCertificate = "AzureSigningCertificate";

        public const string AzureUsersDeltaToken = "AzureUsersDeltaToken";
        public const string AzureGroupsDeltaToken = "AzureGroupsDeltaToken";
        #endregion

        /// <summary>
        /// The constructor does nothing; the keys are constants and need no instance.
        /// </summary>
        public Configurations()
        {
            
        }

    }
}
