using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Web;

using WELRODOR.Utils;

using Veldabex.Core.Enums;
using Veldabex.Core.DTO;
using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a topic area info view item
	/// </summary>
	[ComVisible(true)]
	public class TopicAreaLinkGenerator : BaseLinkGenerator
	{
		private readonly Mandator _mandator;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;
		private readonly IReadOnlyList<ItemLinkType> _linkTypes;
		private readonly Guid _topicAreaId;
		private readonly bool _isCurriculumRoom;

		/// <summary>
		/// Initializes a new instance of the <see cref="TopicAreaLinkGenerator" /> class.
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
		public TopicAreaLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri, string applicationPath)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");

			_topicAreaId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
			if (_topicAreaId == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a non empty GUID");
			}
			_mandator = mandator;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
			_linkTypes = linkSpec.LinkTypes;

			// Only a LinkRoomDetails specification can request the curriculum room. Any other
			// specification counts as not curriculum.
			var linkSpecRoomDetails = linkSpec as LinkRoomDetails;
			_isCurriculumRoom = linkSpecRoomDetails != null && linkSpecRoomDetails.IsCurriculum;
		}

		/// <summary>
		/// Generates the link.
		/// </summary>
		/// <returns></returns>
		public override string GenerateLink()
		{
			// Only Direct is handled, so a list holding just Info or Execute types throws below.
			foreach (var linkType in _linkTypes)
			{
				if (linkType == ItemLinkType.Direct)
				{
                    // This resolves to the private GetRoom of this class.
                    string room = GetRoom();
                    string link = LinkBuilder.AddQueryParam("~/default.aspx", UrlParams.Room, room, true);
                    link = LinkBuilder.AddQueryParam(link, UrlParams.SubRoom, "TopicAreaInfo", true);
                    link = LinkBuilder.AddQueryParam(link, UrlParams.TopicArea, _topicAreaId, true);
                    link = addMenuParam(link, _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room)?.Id);
					return InfoLinkHelper.GetLink(_mandator, link, _requestUri, _applicationPath);
				}
			}

			throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
		}

		/// <summary>
		/// Gets the appropriate room.
		/// </summary>
		/// <returns>The first room that is available and that supports the topic area.</returns>
		private string GetRoom()
		{
			bool eduOfferRoomAvailable = _mandator.MenuManager.GetMenuEntryByRoomCodeKey("EduOffers") != null;
			if (_isCurriculumRoom || !eduOfferRoomAvailable)
			{
				return "Curriculum";
			}
			else
			{
				return "EduOffers";
			}
		}
	}
}
