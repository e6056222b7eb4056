using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Web.UI.WebControls;

namespace Veldabex.BizObjects.Mail.Placeholders
{
	/// <summary>
	/// A class for filling the recertification overview link.
	/// </summary>
	[ComVisible(true)]
	public class LinkCertificationOverviewsPlaceholderFiller : IPlaceholderFiller
	{
		private readonly Func<int, string, string> _resourceLookup;

		/// <summary>
		/// A list of placeholders that this can fill.
		/// </summary>
		public List<string> PlaceholdersFilled
		{
			get { return _placeholdersFilled; }
		}

		private List<string> _placeholdersFilled = new List<string>
		{
			PlaceHolderKeys.LinkCertificationOverviews
		};

		/// <summary>
		/// A constructor.
		/// </summary>
		public LinkCertificationOverviewsPlaceholderFiller(Func<int, string, string> resourceLookup)
		{
			if (resourceLookup == null)
			{
				throw new ArgumentNullException("resourceLookup");
			}
			// The lookup takes a language ID and a resource key and returns the localised text.
			_resourceLookup = resourceLookup;
		}

		/// <summary>
		/// Fill placeholders with link to the recertification overview
		/// </summary>
		public void FillPlaceholders(Dictionary<string, string> placeholderValues, MailRecipient recipient)
		{
			// The mandator comes from the recipient, not from a context, so the base URL follows
			// each recipient's own mandator.
			var mandator = BOMandator.GetMandator(recipient.MandatorId);
			var coursewareOverviewLink = BOLinks.GetLinkBaseUrl(mandator) + "AdminTool/AdminPage.aspx?apg=AdminStatsRecertificationOverview&refresh=true";
			// The value is an HTML anchor whose text is in the recipient's language, so it only
			// shows as a link in HTML bodies.
			placeholderValues[PlaceHolderKeys.LinkCertificationOverviews] = string.Format("<a href=\"{0}\">{1}</a>", coursewareOverviewLink, _resourceLookup(recipient.LanguageId, "AdminMenu.StatsReCertificationOverview.Title"));
		}
	}
}
