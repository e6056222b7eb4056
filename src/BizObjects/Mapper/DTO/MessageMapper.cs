/*
 * Converts messages between the content-management model and the DTO. The message and dependency
 * types are cast to and from their integer ids, and ImageFileId is carried as FotoFileId.
 * MapDtoToView either fills a caller-supplied model or creates a new one.
 */
using System;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class MessageMapper
	{
		#region MembersStatic

		/// <summary>
		/// A missing Id becomes Guid.Empty. The validity dates are copied unchanged.
		/// </summary>
		public static Result<Message> MapViewToDto(MessageModel model)
		{
			if (model == null)
			{ return Result.Fail<Message>("Can't map from a null MessageModel."); }

			var dto = new Message
			{
				Id = model.Id ?? Guid.Empty,
				MessageTypeId = (int)model.MessageType,
				DependencyTypeId = (int)model.DependencyType,
				FotoFileId = model.ImageFileId,
				LocalizedBodyId = model.LocalizedBodyId,
				LocalizedHeadlineId = model.LocalizedHeadlineId,
				LocalizedTitleId = model.LocalizedTitleId,
				ValidFrom = model.ValidFrom,
				ValidTo = model.ValidTo
			};
			return Result.Ok(dto);
		}

		public static Result<MessageModel> MapDtoToView(Message dto, MessageModel model = null)
		{
			if (dto == null)
			{
				return Result.Fail<MessageModel>("Can't map from a null Message DTO.");
			}
			// When a model is passed in, it is updated in place and also returned as result.Value.
			// Properties not assigned below keep their previous values.
			var result = model ?? new MessageModel();
			result.Id = dto.Id;
			// An int-to-enum cast does no validation, so an unknown id yields an undefined enum
			// value instead of a failure.
			result.MessageType = (BOMessages.MessageTypeId)dto.MessageTypeId;
			result.DependencyType = (BODependencies.DependencyTypeId)dto.DependencyTypeId;
			result.ImageFileId = dto.FotoFileId;
			result.LocalizedBodyId = dto.LocalizedBodyId;
			result.LocalizedHeadlineId = dto.LocalizedHeadlineId;
			result.LocalizedTitleId = dto.LocalizedTitleId;
			result.ValidFrom = dto.ValidFrom;
			result.ValidTo = dto.ValidTo;

			return Result.Ok(result);
		}

		#endregion MembersStatic
	}
}
