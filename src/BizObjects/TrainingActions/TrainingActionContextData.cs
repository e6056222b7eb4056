/*
 * Holds the training details a training action needs when composing mail, such as title, dates,
 * location, capacity and delivery flags. It is serializable, and every member is virtual so a
 * subtype can override it. The two methods resolve the organizer's sender address through
 * BOOrganisationUnits, passing the possibly null OrganizerId along with the sending mandator's
 * default address and friendly name.
 */
using System;
using System.Web.Configuration;
using Veldabex.BizObjects.TrainingActions.Actions;
using Veldabex.DataAccess;
using System.Net.Mail;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.TrainingActions
{
	[Serializable]
	[ComVisible(true)]
	public class TrainingActionContextData
	{
		public virtual string Title { get; set; }
		public virtual string TitleForLearners { get; set; }
		public virtual string Description { get; set; }
		public virtual DateTime? StartDate { get; set; }
		public virtual DateTime? EndDate { get; set; }
		public virtual string Location { get; set; }
		public virtual bool IsClosed { get; set; }
		public virtual bool IsCancelled { get; set; }
		/// <summary>
		/// When TrainingActionContext is built with this data and no organizer id of its own, it
		/// copies this value as its organizer.
		/// </summary>
		public virtual Guid? OrganizerId { get; set; }
		public virtual int? MaxWaitList { get; set; }
		public virtual int TrainingFreeWaitlistSeats { get; set; }
		public virtual bool IsMicroTraining { get; set; }
		public virtual DateTime? LatestCancellation { get; set; }
		public virtual Guid? TrainingLocationID { get; set; }
		public virtual Guid TrainingTitleId { get; set; }
		public virtual string Tag { get; set; }
		public virtual int? BufferBefore { get; set; }
		public virtual int? BufferAfter { get; set; }
		public virtual bool? IsPermissionRequired { get; set; }
		public virtual string HintsForParticipants { get; set; }
		public virtual string OrganizationalInfo { get; set; }
		public virtual string ExternalLink { get; set; }
		public virtual string ExternalLinkLabel { get; set; }
		public virtual bool IsWaitingListAutomaticallyAdvanced { get; set; }

		public virtual bool IsMsTeams { get; set; }
		public virtual bool IsHybrid { get; set; }
		public virtual bool IsVirtual { get; set; }

		public virtual int? ActivityId { get; set; }
		public virtual int? GroupId { get; set; }

		/// <summary>
		/// Reads Id, the default organizer address and its friendly name from sendingMandator, so a
		/// null mandator throws NullReferenceException before the lookup runs.
		/// </summary>
		public virtual MailAddress GetOrganizerEmail(Mandator sendingMandator)
		{
			return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(sendingMandator.Id,
				OrganizerId,
				sendingMandator.MailDefaultOrganizerAddress,
				sendingMandator.MailDefaultOrganizerFriendlyName).OUMailAddress;

		}

		/// <summary>
		/// Differs from GetOrganizerEmail only in passing the mandator's ICS address and ICS
		/// friendly name as defaults.
		/// </summary>
		public virtual MailAddress GetOrganizerICSMail(Mandator sendingMandator)
		{
			return BOOrganisationUnits.GetOUSignatureAndSenderMailAddress(sendingMandator.Id,
				OrganizerId,
				sendingMandator.MailDefaultOrganizerAddressICS,
				sendingMandator.MailDefaultOrganizerICSFriendlyName).OUMailAddress;

		}

	}

}
