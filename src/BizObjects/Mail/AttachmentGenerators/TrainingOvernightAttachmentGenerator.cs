using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.AttachmentGenerators
{
	/// <summary>
	/// Mail attachment generator for the training overnight
	/// </summary>
	[ComVisible(true)]
	public class TrainingOvernightAttachmentGenerator : IBaseAttachmentGenerator
	{
		#region Properties

		/// <summary>
		/// Exporter object from the Overnight
		/// </summary>
		public dynamic TrainingOvernightExporter { get; private set; }

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="trainingOvernightExporter">
		/// Exporter object from the Overnight.
		/// </param>
		public TrainingOvernightAttachmentGenerator(dynamic trainingOvernightExporter)
		{
			this.TrainingOvernightExporter = trainingOvernightExporter;
		}

		#endregion

		#region IBaseAttachmentGenerator Members

		/// <summary>
		/// Returns the IDs of attachments generated for the given message
		/// </summary>
		public List<Guid> GetAttachmentIDs(string message)
		{
			List<Guid> attachmentIDList = new List<Guid>();

			// The message is ignored. The exporter's file is attached whenever an exporter is
			// present, whatever placeholders the text holds.
			if (this.TrainingOvernightExporter != null)
			{
				// This is bound at runtime through dynamic. An exporter lacking GetFileID, or
				// returning a value not convertible to Guid, throws a runtime binder exception
				// here.
				attachmentIDList.Add(this.TrainingOvernightExporter.GetFileID());
			}

			return attachmentIDList;
		}

		#endregion
	}
}
