/*
 * Converts qualification notifications between the model and the DTO, casting the notification
 * period type to and from an int. The class is not static, but both methods are. The DTO-to-model
 * direction also fills MailTemplateCodeKey, LastModifiedBy and IsVariantTemplate, which the
 * model-to-DTO direction does not write back.
 */
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public class QualificationNotificationMapper
	{
		#region MembersStatic

		/// <summary>
		/// Id is copied as is, with no Guid.Empty default. NotificationType is stored as its
		/// integer value.
		/// </summary>
		public static Result<QualificationNotification> MapViewToDto(QualificationNotificationModel model)
		{
			if (model == null) {
				return Result.Fail<QualificationNotification>("Can't map from a null model");
			}

			return Result.Ok(
				new QualificationNotification
				{
					Id = model.Id,
					QualificationId = model.QualificationId,
					MailTemplateId = model.MailTemplateId,
					LastModifiedByUserId = model.LastModifiedByUserId,
					LastModifiedDate = model.LastModifiedDate,
					NotificationType = (int)model.NotificationType,
					NotificationDate = model.NotificationDate,
					NotificationReccuringDate = model.NotificationReccuringDate,
					NotificationWeeks = model.NotificationWeeks
				});
		}

		public static Result<QualificationNotificationModel> MapDtoToView(QualificationNotification dto)
		{
			if (dto == null) {
				return Result.Fail<QualificationNotificationModel>("DTO is null, mapping failed.");
			}

			// The integer NotificationType is cast back to QualificationNotificationPeriodType
			// without validation.
			return Result.Ok(
				new QualificationNotificationModel
				{
					Id = dto.Id,
					QualificationId = dto.QualificationId,
					MailTemplateId = dto.MailTemplateId,
					MailTemplateCodeKey = dto.MailTemplateCodeKey,
					LastModifiedBy = dto.LastModifiedBy,
					LastModifiedByUserId = dto.LastModifiedByUserId,
					LastModifiedDate = dto.LastModifiedDate,
					NotificationType = (Core.Enums.QualificationNotificationPeriodType)dto.NotificationType,
					NotificationDate = dto.NotificationDate,
					NotificationReccuringDate = dto.NotificationReccuringDate,
					NotificationWeeks = dto.NotificationWeeks,
					IsVariantTemplate = dto.IsVariantTemplate
				});
		}

		#endregion MembersStatic
	}
}
