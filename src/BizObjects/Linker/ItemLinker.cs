using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.LearnerDesktop.Navigation;
using Veldabex.Core.Enums;
using Veldabex.Web.UI;

namespace Veldabex.BizObjects.Linker
{
	/// <summary>
	/// Handles all the link generation to all item types
	/// </summary>
	[ComVisible(true)]
	public class ItemLinker
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly Func<string, string> _urlResolver;

		/// <summary>
		/// Creates an item linker
		/// </summary>
		/// <param name="urlResolver">
		/// Required as an injection point supplying access to the MapPathUrlAbsolute method of
		/// System.Web.HttpAppliationState.  This avoids making the ItemLinker dependent on System.Web
		/// </param>
		public ItemLinker(Func<string, string> urlResolver)
		{
			// The resolver is required because the error and not-authorized paths below return
			// resolved urls.
			if (urlResolver == null)
			{
				throw new ArgumentNullException("urlResolver");
			}

			_urlResolver = urlResolver;
		}

		/// <summary>
		/// Generate the link for the item context indicted in the query string
		/// </summary>
		/// <param name="appUser">The current user</param>
		/// <param name="linkTag">the tag for the target item</param>
		/// <param name="requestUrl">
		/// Uri for the request - usually from <see cref="System.Web.HttpRequest.Url"/>
		/// </param>
		/// <param name="applicationPath">Current HttpRequest application path</param>
		/// <param name="linkType">Direct or Info link</param>
		/// <param name="optionalParams">Optional parameters to add to the raw url</param>
		public string GenerateLink(AppUser appUser, string linkTag, Uri requestUrl, string applicationPath, ItemLinkType linkType, Dictionary<string, string> optionalParams = null)
		{
			LinkDetails linkDetails;
			// The lookup is scoped by the user's mandant, user id and multi-mandator trainings
			// setting. An unknown tag yields the error page url, not an exception.
			if (!BOLinks.TryGetLinkDetailsByTag(linkTag, appUser.MandantId, appUser.UserId,
				appUser.Mandator.TrainingsMultiMandator, out linkDetails))
			{
				log.WarnFormat("linkTag value '{0}' was present in the query string, but no matching item was found.", linkTag);
				return _urlResolver("~/ErrorPages/ErrorPage.aspx?errorKey=ErrorPage.LinkItemMissing");
			}

			// This overrides the stored type with the requested one, so the access check and
			// generator choice follow the caller. The setter inserts at the front of LinkTypes
			// rather than replacing.
			linkDetails.LinkType = linkType;

			// Access is checked before any link is built. Denied users only ever receive the
			// not-authorized url.
			if (!LinkerFactory.CreateLinkAccessor(linkDetails, appUser).IsLinkAccessible())
			{
				log.WarnFormat("linkTag value '{0}' was present in the query string, but the current user '{1}' does not have access.",
					linkTag, appUser.UserId);
				// The reason is sent as the enum's hash code, which for an int-based enum is its
				// numeric value.
				return _urlResolver("~/Login/NotAuthorized.aspx?reason=" + NotAuthorizedReason.LinkerNoAccess.GetHashCode());
			}

		    return LinkerFactory.CreateGenerator(linkDetails, appUser.Mandator, appUser, requestUrl, applicationPath, linkDetails.IsEduCatalogItemAndUnassigned, optionalParams)
                .GenerateLink();
		}

		/// <summary>
		/// Generate the link for the resulting ExecuteCommand
		/// </summary>
		/// <param name="appUser">The logged in user</param>
		/// <param name="itemId">The specified LinkedObjectId as queried from TBL_CON_Links</param>
		/// <param name="linkedObjectType">The specified LinkedObjectType as queried from TBL_CON_Links</param>
		/// <param name="requestUrl">
		/// Uri for the request - usually from <see cref="System.Web.HttpRequest.Url"/>
		/// </param>
		/// <param name="applicationPath">Current HttpRequest application path</param>
		/// <param name="optionalParams">Optional parameters to add to the raw url</param>
		public string OpenExecuteLink(AppUser appUser, Guid itemId, LinkedObjectType linkedObjectType, Uri requestUrl, string applicationPath, Dictionary<string, string> optionalParams = null)
		{
			LinkOptions linkOptions;
			// This overload discards the link options for callers that only need the url.
			return OpenExecuteLink(appUser, itemId, linkedObjectType, requestUrl, applicationPath, out linkOptions, optionalParams);
		}

        /// <summary>
        /// Generate the link and command options for the resulting ExecuteCommand
        /// </summary>
        /// <param name="appUser">The logged in user</param>
        /// <param name="itemId">The specified LinkedObjectId as queried from TBL_CON_Links</param>
        /// <param name="linkedObjectType">The specified LinkedObjectType as queried from TBL_CON_Links</param>
        /// <param name="requestUrl">
        /// Uri for the request - usually from <see cref="System.Web.HttpRequest.Url"/>
        /// </param>
        /// <param name="applicationPath">Current HttpRequest application path</param>
        /// <param name="linkOptions">LinkOptions that needs to be merged in IView</param>
        /// <param name="optionalParams">Optional parameters to add to the raw url</param>
        public string OpenExecuteLink(AppUser appUser, Guid itemId, LinkedObjectType linkedObjectType, Uri requestUrl, string applicationPath, out LinkOptions linkOptions, Dictionary<string, string> optionalParams = null)
		{
			// Execute links skip the tag lookup and accessibility check done in GenerateLink. Only
			// the flag below decides about permission checks.
			LinkSpecification details = new LinkSpecification(){
                    LinkedObjectId = itemId,
                    LinkedObjectType = linkedObjectType,
                    LinkType = ItemLinkType.Execute,
                    ShouldExcludePermissionChecks = ShouldExcludePermissionChecks(linkedObjectType, requestUrl) };

			// An execute link is never treated as an unassigned catalog item.
			return LinkerFactory.CreateGenerator(details, appUser.Mandator, appUser, requestUrl, applicationPath, false, optionalParams)
                .GenerateLink(out linkOptions);
		}

        /// <summary>
        /// Permission checks are excluded only for Link objects requested from a path containing
        /// "desktop", in any case. For example, "/app/LearnerDesktop/Home.aspx" qualifies. A null
        /// request url keeps the checks.
        /// </summary>
        private bool ShouldExcludePermissionChecks(LinkedObjectType linkedObjectType, Uri requestUrl)
        {
            if (requestUrl == null)
            {
				return false;
            }

            if (linkedObjectType != LinkedObjectType.Link)
            {
				return false;
            }

            if (requestUrl.AbsolutePath.IndexOf("desktop", StringComparison.OrdinalIgnoreCase) < 0)
            {
				return false;
            }

			return true;
        }
    }
}
