using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.Mapper.PrintTemplates;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;
using WELRODOR.Utils.DateFormatting;

namespace Veldabex.BizObjects.Mail.AttachmentGenerators
{
	/// <summary>
	/// Mail attachment generator for a training (trainings annual plan)
	/// </summary>
	[ComVisible(true)]
	public class TrainingActionAttachmentGenerator : IBaseAttachmentGenerator
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(TrainingActionAttachmentGenerator));

		#region Properties

		/// <summary>
		/// Database file ids of the selected attachment.
		/// </summary>
		public List<Guid> AttachmentFileIDs { get; private set; }

		/// <summary>
		/// Original names of the selected attachment.
		/// </summary>
		public List<string> AttachmentFileNames { get; private set; }

		/// <summary>
		/// Id of the User/learner, who generated the mail.
		/// </summary>
		public int UserId { get; private set; }

		/// <summary>
		/// Id of the training.
		/// </summary>
		public Guid TrainingId { get; private set; }

		/// <summary>
		/// Id of the participants list attachment.
		/// </summary>
		public Guid? AttachmentFileIDParticipantsList { get; private set; }

		/// <summary>
		/// Id of the expectations list attachment.
		/// </summary>
		public Guid? AttachmentFileIDExpectationsList { get; private set; }

		/// <summary>
		/// Id of the overnight list attachment.
		/// </summary>
		public Guid? AttachmentFileIDOvernighList { get; private set; }

		#endregion

		#region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="userId">
		/// Id of the User/learner, who generated the mail.
		/// </param>
		/// <param name="trainingId">
		/// Id of the training.
		/// </param>
		/// <param name="attachmentFileIDs">
		/// Database file ids of the selected attachment.
		/// </param>
		/// <param name="attachmentFileNames">
		/// Original names of the selected attachment.
		/// </param>
		/// <param name="attachmentFileIDParticipantsList">
		/// Database file id of the participants list.
		/// </param>
		/// <param name="attachmentFileIDExpectationsList">
		/// Database file id of the expectations list.
		/// </param>
		/// <param name="attachmentFileIDOvernighList">
		/// Database file id of the overnight list.
		/// </param>
		public TrainingActionAttachmentGenerator(int userId, Guid trainingId,
			List<Guid> attachmentFileIDs, List<string> attachmentFileNames,
			Guid? attachmentFileIDParticipantsList, Guid? attachmentFileIDExpectationsList, Guid? attachmentFileIDOvernighList)
		{
			// The lists are kept by reference. A null AttachmentFileIDs simply contributes no
			// manual files.
			this.AttachmentFileIDs = attachmentFileIDs;
			this.AttachmentFileNames = attachmentFileNames;
			this.UserId = userId;
			this.TrainingId = trainingId;
			this.AttachmentFileIDParticipantsList = attachmentFileIDParticipantsList;
			this.AttachmentFileIDExpectationsList = attachmentFileIDExpectationsList;
			this.AttachmentFileIDOvernighList = attachmentFileIDOvernighList;
		}

		#endregion

		#region IBaseAttachmentGenerator Members

		/// <summary>
		/// Returns the IDs of attachments generated for the given message
		/// </summary>
		public List<Guid> GetAttachmentIDs(string message)
		{
			List<Guid> attachmentIDList = new List<Guid>();

			// An empty or whitespace message returns an empty list without loading the user or
			// rendering anything.
			if (!String.IsNullOrWhiteSpace(message))
			{
				AppUser appUser = AppUser.Get(UserId, false);

				// first, add files that might have been picked manually
				if (AttachmentFileIDs != null && AttachmentFileIDs.Count > 0)
				{
					// The result order is fixed: manual files, then participants, expectations,
					// overnight, agenda and activity description. Duplicates are not removed.
					foreach (Guid att in AttachmentFileIDs)
					{
						attachmentIDList.Add(att);
					}
				}

				// Participants list
				if (message.Contains("{attachmentParticipantsList}"))
				{
					// A placeholder without a stored file id is silently ignored.
					if (this.AttachmentFileIDParticipantsList.HasValue)
					{
						attachmentIDList.Add(this.AttachmentFileIDParticipantsList.Value);
					}
				}

				// Expectations list
				if (message.Contains("{attachmentExpectationsList}"))
				{
					if (this.AttachmentFileIDExpectationsList.HasValue)
					{
						attachmentIDList.Add(this.AttachmentFileIDExpectationsList.Value);
					}
				}

				// Overnight list
				if (message.Contains("{attachmentOvernightList}"))
				{
					if (this.AttachmentFileIDOvernighList.HasValue)
					{
						attachmentIDList.Add(this.AttachmentFileIDOvernighList.Value);
					}
				}

				// Agenda
				if (message.Contains("{attachmentTrainingAgenda}"))
				{
					// The agenda is rendered to PDF on every call whose message contains the
					// placeholder. Nothing is cached between calls.
					var idAgenda = CreateAgendaAttachment(UserId, TrainingId, new SchedulePrintMapper(appUser), "TrainingEventSchedule");
					if (idAgenda.HasValue)
					{
						attachmentIDList.Add(idAgenda.Value);
					}
				}

				// Activity description
				if (message.Contains("{attachmentTrainingActivityDescription}"))
				{
					// The same routine is used with a different mapper and template. The template
					// code name also selects the file name resource.
					var idActivityDescription = CreateAgendaAttachment(UserId, TrainingId, new ActivityDescriptionPrintMapper(appUser), "TrainingEventDetail");
					if (idActivityDescription.HasValue)
					{
						attachmentIDList.Add(idActivityDescription.Value);
					}
				}
			}

			return attachmentIDList;
		}

		private Guid? CreateAgendaAttachment(int userId, Guid trainingId, IPrintMapper mapper, string templateCodeName)
		{
			// This stays null unless every step succeeds: agenda entries exist, the title has a
			// non-empty protocol type, and the PDF component is available.
			Guid? idFile = null;
			AppUser appUser = AppUser.Get(userId, false);

			// All failures are logged and swallowed, so a broken attachment never stops the mail.
			// The caller just gets no id.
			try
			{
				var eventModel = new TrainingEventModel
				{
					Id = trainingId
				};
				eventModel.InitPageData(appUser);

				if (eventModel.HasAgendaEntries)
				{
					//Only do this if its from an annual plant ( attached to a period ) to get the type of annual plan
					var resultItem = BOTraining.SelectTitle(WELRODOR.Utils.CommonHelper.GetGuid(eventModel.TrainingTitleID), null);
					// Guid.Empty is the fallback passed here. An empty protocol type skips the
					// attachment entirely.
					var protocolType = WELRODOR.Utils.CommonHelper.GetGuid(resultItem["protocolType_id"], Guid.Empty);
					if (protocolType != Guid.Empty)
					{
						var viewModel = mapper.Map(eventModel);
						string htmlString = BOPrintTemplates.RenderTemplate(appUser, templateCodeName, viewModel);

						using (MemoryStream memoryStream = new MemoryStream())
						{
							AbcPdf pdfFile = new AbcPdf();

							if (pdfFile.Available)
							{
								pdfFile.Landscape = true;
								pdfFile.WriteHTML(htmlString);

								// The learner-facing title is preferred, falling back to Title
								// when it is null or empty.
								string name = AttachmentFileName(appUser.ResourceString("AdminTool.Inhalt.Trainings.Filename." + templateCodeName),
									string.IsNullOrEmpty(eventModel.TitleForLearners) ? eventModel.Title : eventModel.TitleForLearners,
									eventModel.StartDate, eventModel.EndDate);
								idFile = pdfFile.GetFileId(appUser, name);
							}
							else
							{
								log.Warn("AbcPdf not available to generate training Agenda attachment.");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				log.Error("Error to generate training Agenda attachment.", ex);
			}

			// An empty id is normalised to null, so callers only need to test HasValue.
			if (idFile == Guid.Empty)
			{
				idFile = null;
			}
			return idFile;
		}

		private string AttachmentFileName(string attachmentName, string eventTitle, DateTime? startDate, DateTime? endDate)
		{
			// The name is cleaned before ".pdf" is appended, so the extension is never altered.
			// For example, "Agenda", "Safety Day" and a date range become "Agenda_Safety
			// Day_<range>" after cleaning, plus ".pdf".
			return CommonHelper.CleanFilenameString(
				$"{attachmentName}_{eventTitle}_{DateRangeFormatter.FormatDateRange(startDate, endDate)}") + ".pdf";
		}

		#endregion
	}
}
