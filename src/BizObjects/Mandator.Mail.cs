using System;
using System.Net.Mail;

namespace Veldabex.BizObjects
{
	public partial class Mandator
	{
		/// <summary>
		/// The sender address of the given organizer (organisation unit); the mandator's default organizer address when the unit has none.
		/// </summary>
		public string GetOrganizerEmail(Guid? organizerId)
		{
			MailAddress address = BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(Id, organizerId,
				MailDefaultOrganizerAddress, MailDefaultOrganizerFriendlyName, ResourceString).OUMailAddress;
			return address != null ? address.Address : MailDefaultOrganizerAddress;
		}
	}
}
