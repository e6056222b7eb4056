/*
 * Describes one queued mail: its key, language, recipient, optional send time, optional alternate
 * view, the MailMessage itself, attachments and queue state. It uses public fields rather than
 * properties.
 */
using System;
using System.Collections.Generic;
using Veldabex.Core.Enums;


namespace Veldabex.Core.DTO
{
	public class QueueMail
	{
        public Guid Id;
		public string CodeKey;
		public int LanguageId;
		public int? RecipientUserId;
		public Guid MandatorId;
		public Guid? ContextId;
		public DateTimeOffset? DateToSend;
		public string AlternateViewMIME;
		public string AlternateViewContents;
		public System.Net.Mail.MailMessage Message;
		/// <summary>
		/// The only member initialized here, so it starts as an empty list rather than null.
		/// </summary>
		public List<Guid> AttachmentIds = new List<Guid>();
		public QueuedMailState State;
		public bool IsActivated;
		public string AdditionalHeaders;
	}

}
