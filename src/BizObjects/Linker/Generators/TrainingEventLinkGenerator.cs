using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Web;

using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.Core.Enums;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a training event info view
	/// </summary>
	[ComVisible(true)]
	public class TrainingEventLinkGenerator : BaseLinkGenerator
	{
		readonly Guid _trainingEventId;
		readonly IReadOnlyList<ItemLinkType> _linkTypes;
		readonly Mandator _mandator;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;

		/// <summary>
		/// Initializes a new instance of the <see cref="TrainingEventLinkGenerator" /> class.
		/// </summary>
		/// <param name="linkSpec">The link spec.</param>
		/// <param name="mandator">The mandator.</param>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="applicationPath">The application path.</param>
		/// <exception cref="System.ArgumentNullException">
		/// linkSpec
		/// or
		/// mandator
		/// or
		/// requestUri
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">linkSpec - Expected object ID to be a non empty GUID</exception>
		public TrainingEventLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri, string applicationPath)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");

			_trainingEventId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
			if (_trainingEventId == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a non empty GUID");
			}
			
			_linkTypes = linkSpec.LinkTypes;
			_mandator = mandator;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
		}

		/// <summary>
		/// Generates the link.
		/// </summary>
		/// <returns></returns>
		public override string GenerateLink()
		{
			// Info and Direct wrap BaseUrl through InfoLinkHelper. Execute and ExecuteNew return
			// BaseUrl as it is.
			foreach (var linkType in _linkTypes)
			{
				if (linkType == ItemLinkType.Info || linkType == ItemLinkType.Direct)
				{
					return InfoLinkHelper.GetLink(_mandator, BaseUrl, _requestUri, _applicationPath);
				}
				else if (linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
				{
					return BaseUrl;
				}
			}

			throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
		}

        /// <summary>
        /// Gets the base URL.
        /// </summary>
        /// <value>
        /// The base URL.
        /// </value>
        public string BaseUrl
		{
			get
			{
				string room = GetRoom();
				// The path is mapped to root-absolute here, unlike the "~/" start of the other
				// BaseUrls. This is why the Execute branch can return it without further mapping,
				// and the Info branch passes an already mapped URL to GetLink.
				string url = LinkBuilder.AddQueryParam(InfoLinkHelper.MapPathToRootAbsolute("~/Desktop.aspx", _requestUri, _applicationPath, _mandator.Id), UrlParams.Room, room, true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.SubRoom, "TrainingInfo", true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.Item, _trainingEventId, true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.ItemType, ItemType.Training.GetHashCode(), true);

				// The ids are copied inside BaseUrl, so both Info and Execute links carry Module
				// and EduOffer.
				copyQueryIdParams(_requestUri, new[] { UrlParams.Module, UrlParams.EduOffer }, ref url);
				url = addMenuParam(url, _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room)?.Id);
				return url;
			}
		}
	}
}
