using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Runtime.InteropServices;
using System.Web;
using WELRODOR.Utils;
using log4net;

using Veldabex.BizObjects.Linker;
using Veldabex.Core.Enums;
using Veldabex.BizObjects;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a module info item
	/// </summary>
	[ComVisible(true)]
	public class ModuleLinkGenerator : BaseLinkGenerator
	{
		private readonly Guid _moduleId;
		private readonly IReadOnlyList<ItemLinkType> _linkTypes;
		private readonly Mandator _mandator;
		private readonly Uri _requestUri;
		private readonly string _applicationPath;
		private readonly static ILog Log = LogManager.GetLogger(typeof(ModuleLinkGenerator));

		/// <summary>
		/// Initializes a new instance of the <see cref="ModuleLinkGenerator" /> class.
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
		public ModuleLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Uri requestUri, string applicationPath)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");

			_moduleId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
			if (_moduleId == Guid.Empty)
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
			// Info, Direct, Execute and ExecuteNew all yield the same info link, and the first of
			// them in the list wins. Direct is only logged.
			foreach (var linkType in _linkTypes)
			{
				//Direct is not supported for modules, only needed to be able to distinguish between direct module links and info module links
				if (linkType == ItemLinkType.Info || linkType == ItemLinkType.Direct || linkType == ItemLinkType.Execute || linkType == ItemLinkType.ExecuteNew)
				{
					if (linkType == ItemLinkType.Direct)
					{
						Log.InfoFormat("Generating module direct link as info link for module '{0}'", _moduleId);
					}
					string room = GetRoom();
					ModuleViewMode moduleViewMode = (ModuleViewMode)BOModules.GetViewMode(_moduleId).Value;
					// A view mode outside the three cases leaves subRoom as an empty string, and
					// that is still passed to AddQueryParam.
					string subRoom = "";
					switch (moduleViewMode)
					{
						case ModuleViewMode.Default:
							subRoom = "ModuleInfoList";
							break;
						case ModuleViewMode.Grouping:
							subRoom = "ModuleInfoGrouping";
							break;
						case ModuleViewMode.LearningPath:
							subRoom = "ModuleInfoLearningPath";
							break;
					}
					string url = LinkBuilder.AddQueryParam("~/default.aspx", UrlParams.Room, room, true);
					url = LinkBuilder.AddQueryParam(url, UrlParams.SubRoom, subRoom, true);
					url = LinkBuilder.AddQueryParam(url, UrlParams.Module, _moduleId, true);
					url = LinkBuilder.AddQueryParam(url, UrlParams.ItemType, ItemType.Module.GetHashCode(), true);
					// ShowItems is added only outside the edu history room.
					if (!_isEduHistoryRoom)
					{
						url = LinkBuilder.AddQueryParam(url, UrlParams.ShowItems, "1", true);
					}
					// Module is not copied from the request, because the module id is already set
					// explicitly above. Only EduOffer is carried over.
					AddParameters(ref url);
					copyQueryIdParams(_requestUri, new[] { UrlParams.EduOffer }, ref url);
					url = addMenuParam(url, _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room)?.Id);

					return InfoLinkHelper.GetLink(_mandator, url, _requestUri, _applicationPath);
				}
			}

			// Thrown for an empty list or one with none of the four handled types.
			throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
		}
	}
}
