/*
 * Builds an absolute login-page link that carries the mandator ID and a password reset code. The
 * path is prefixed by the base URL that BOLinks returns for the mandator and the optional instance
 * link.
 */
using System;
using System.Web.UI;
using System.Runtime.InteropServices;

using WELRODOR.Utils;

using Veldabex.BizObjects.Linker;
using Veldabex.BizObjects;
using Veldabex.BizObjects.LearnerDesktop.Navigation;

namespace Veldabex.BizObjects.Linker.Generators
{
	/// <summary>
	/// Generates a link to a reset password item
	/// </summary>
	[ComVisible(true)]
	public class ResetPasswordLinkGenerator : BaseLinkGenerator
	{
		readonly Guid _resetCodeId;
		
		readonly Mandator _mandator;
		/// <summary>
		/// Optional; a null value is passed straight to BOLinks.GetLinkBaseUrl.
		/// </summary>
		private readonly string _instanceLink;
		
		public ResetPasswordLinkGenerator(LinkSpecification linkSpec, Mandator mandator, Guid resetCodeId, string instanceLink = null)
			: base(linkSpec)
		{
			_mandator = mandator;
			_instanceLink = instanceLink;

			_resetCodeId = resetCodeId;
		}

		public override string GenerateLink()
		{
			string linkBase = BOLinks.GetLinkBaseUrl(_mandator, null, _instanceLink);

			string link = LinkBuilder.AddQueryParam("Login/Login.aspx", UrlParams.MandatorId, _mandator.Id, true);
			link = LinkBuilder.AddQueryParam(link, "resetCode", _resetCodeId, true);

			// The relative login path is appended to linkBase as is.
			return $"{linkBase}{link}";
		}
	}
}
