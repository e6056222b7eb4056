/*
 * Builds the URL or javascript: link for a document, chosen by the first supported entry in the
 * link specification's link types. The constructor validates its inputs and keeps the request
 * context, and GenerateLink walks the link types in order, returning on the first one it
 * recognises. Info and Direct links wrap the BaseUrl desktop address through InfoLinkHelper.
 * Execute and ExecuteNew look up the user's state for the document and emit a call to the
 * client-side OpenDocument function that points at DocumentViewer.aspx.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Runtime.InteropServices;
using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects;
using Veldabex.Core.Enums;
using System.Globalization;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a document info view item
	/// </summary>
	[ComVisible(true)]
	public class DocumentLinkGenerator : BaseLinkGenerator
	{
		/// <summary>
		/// Parsed from the link specification's object ID; it is never Guid.Empty once the
		/// constructor has finished.
		/// </summary>
		readonly Guid _documentId;
		/// <summary>
		/// Requested link types in priority order; GenerateLink uses the first one it supports.
		/// </summary>
		readonly IReadOnlyList<ItemLinkType> _linkTypes;
		readonly Mandator _mandator;
		/// <summary>
		/// The user whose voluntary-override readiness and document status are looked up for
		/// Execute and ExecuteNew links.
		/// </summary>
		readonly int _userId;
		readonly Uri _requestUri;
		readonly string _applicationPath;
		/// <summary>
		/// Maps a resource key to display text; it supplies the document viewer popup title.
		/// </summary>
		private readonly Func<string, string> _resourceResolver;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentLinkGenerator" /> class.
		/// </summary>
		/// <param name="linkSpec">The link spec.</param>
		/// <param name="mandator">The mandator.</param>
		/// <param name="userId">The user identifier.</param>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="applicationPath">The application path.</param>
		/// <exception cref="System.ArgumentNullException">
		/// linkSpec
		/// or
		/// mandator
		/// or
		/// requestUri
		/// </exception>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// linkSpec - the requested ItemLinkTypes are not supported
		/// </exception>
		public DocumentLinkGenerator(LinkSpecification linkSpec, Mandator mandator, int userId, Uri requestUri, string applicationPath, Func<string, string> resourceResolver)
			: base(linkSpec)
		{
			if (linkSpec == null) throw new ArgumentNullException("linkSpec");
			if (mandator == null) throw new ArgumentNullException("mandator");
			if (requestUri == null) throw new ArgumentNullException("requestUri");
			if (resourceResolver == null) throw new ArgumentNullException("resourceResolver");

			// An ID that converts to Guid.Empty is rejected, so every later lookup and URL carries
			// a non-empty document ID.
			_documentId = CommonHelper.GetGuid(linkSpec.LinkedObjectId);
			if (_documentId == Guid.Empty)
			{
				throw new ArgumentOutOfRangeException("linkSpec", "Expected object ID to be a GUID");
			}

			_linkTypes = linkSpec.LinkTypes;
			_mandator = mandator;
			_userId = userId;
			_requestUri = requestUri;
			_applicationPath = applicationPath;
			_resourceResolver = resourceResolver;
		}

		/// <summary>
		/// Generates the link.
		/// </summary>
		/// <returns></returns>
		public override string GenerateLink()
		{
			// Unsupported entries are skipped. An empty list, or one with no supported type, falls
			// through to the exception after the loop.
			foreach (var linkType in _linkTypes)
			{
				if (linkType == ItemLinkType.Info)
				{
					return InfoLinkHelper.GetLink(_mandator, BaseUrl, _requestUri, _applicationPath);
				}
				else if (linkType == ItemLinkType.Direct)
				{
					// Direct differs from Info only by the AutoStart=1 parameter added to the same
					// base URL.
					string infoLink = LinkBuilder.AddQueryParam(BaseUrl, UrlParams.AutoStart, "1", true);
					return InfoLinkHelper.GetLink(_mandator, infoLink, _requestUri, _applicationPath);
				}
				else if (linkType == ItemLinkType.Execute)
				{
					// Both lookups run on every call, so each generated Execute link reflects the
					// user's state at the moment it is built.
					bool isVoluntaryOverride = BOExpiredItems.IsReadyForVoluntaryOverride(_userId, _documentId);
					var documentStatusAndReadConfirmationData = BODocuments.GetDocumentStatusAndReadConfirmationData(_userId, _documentId);

					// Builds the viewer address rooted for this mandator, then appends the
					// document ID, read confirmation and item status as query parameters.
					string url = InfoLinkHelper.MapPathToRootAbsolute("~/DocumentViewer.aspx", _requestUri, _applicationPath, _mandator.Id);
					url = LinkBuilder.AddQueryParam(url, "document_id", _documentId, true);
					url = LinkBuilder.AddQueryParam(url, "readConfirmation", documentStatusAndReadConfirmationData.ReadConfirmation, true);
					url = LinkBuilder.AddQueryParam(url, "itemStatus", documentStatusAndReadConfirmationData.ItemStatus, true);

					// The title is JavaScript-encoded because it sits inside single quotes. The
					// override flag is left unquoted: true becomes "True" and then "true", a
					// JavaScript boolean literal.
					return string.Format(
						"javascript:void(OpenDocument('{0}', '{1}', '{2}', {3}))",
						_documentId,
						url,
						HttpUtility.JavaScriptStringEncode(_resourceResolver("LearnerDesktop.Navigation.DocumentsAndMedia.Popup.Title")),
						Convert.ToString(isVoluntaryOverride, CultureInfo.InvariantCulture).ToLowerInvariant());
				}
				else if (linkType == ItemLinkType.ExecuteNew)
				{
					// Added the ItemLinkType.ExecuteNew flag for PDF viewer compatible with Tablet app. Previous flag was sometimes causing a blank page, introduced this ItemLinkType for backwords compatibility.
					bool isVoluntaryOverride = BOExpiredItems.IsReadyForVoluntaryOverride(_userId, _documentId);
					var documentStatusAndReadConfirmationData = BODocuments.GetDocumentStatusAndReadConfirmationData(_userId, _documentId);
					string url = InfoLinkHelper.MapPathToRootAbsolute("~/DocumentViewer.aspx", _requestUri, _applicationPath, _mandator.Id);
					url = LinkBuilder.AddQueryParam(url, "document_id", _documentId, true);
					url = LinkBuilder.AddQueryParam(url, "readConfirmation", documentStatusAndReadConfirmationData.ReadConfirmation, true);
					url = LinkBuilder.AddQueryParam(url, "itemStatus", documentStatusAndReadConfirmationData.ItemStatus, true);
					// The resulting URL is the same as in the Execute branch, plus
					// newReactPage=true.
					url = LinkBuilder.AddQueryParam(url, "newReactPage", "true", true);
					return string.Format(
						"javascript:void(OpenDocument('{0}', '{1}', '{2}', {3}))",
						_documentId,
						url,
						HttpUtility.JavaScriptStringEncode(_resourceResolver("LearnerDesktop.Navigation.DocumentsAndMedia.Popup.Title")),
						Convert.ToString(isVoluntaryOverride, CultureInfo.InvariantCulture).ToLowerInvariant());
				}
			}

			// Reached only when no entry matched; the message lists every requested type, joined
			// by ", ".
			throw new NotImplementedException(string.Format("None of the requested ItemLinkTypes '{0}' are supported.", string.Join(", ", _linkTypes)));
		}

		/// <summary>
		/// Gets the base URL.
		/// </summary>
		/// <value>
		/// The base URL.
		/// </value>
		private string BaseUrl
		{
			get
			{
				// The room from the inherited GetRoom also selects the menu entry below, so both
				// lines must use the same value.
				string room = GetRoom();
				string url = LinkBuilder.AddQueryParam("~/Desktop.aspx", UrlParams.Room, room, true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.SubRoom, "DocumentInfo", true);
				url = LinkBuilder.AddQueryParam(url, UrlParams.Item, _documentId, true);
				// This is the hash code of ItemType.Document, which equals its numeric value for
				// an int-based enum.
				url = LinkBuilder.AddQueryParam(url, UrlParams.ItemType, ItemType.Document.GetHashCode(), true);
				url = LinkBuilder.AddQueryParam(url, "showLink", "1", true);
				// url is passed by reference so copyQueryIdParams can extend it, using the request
				// URI and the Module and EduOffer keys.
				copyQueryIdParams(_requestUri, new[] { UrlParams.Module, UrlParams.EduOffer }, ref url);
				// When the room has no menu entry, null is passed as the menu ID.
				url = addMenuParam(url, _mandator.MenuManager.GetMenuEntryByRoomCodeKey(room)?.Id);
				return url;
			}
		}
	}
}
