using System;
using System.Runtime.InteropServices;

using WELRODOR.Utils;

using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class LinkMapper
	{
		#region Members

		public static Result<Core.DTO.Link> MapViewToDto(LinkModel model, Guid mandatorId)
		{
			if (model == null)
				return Result.Fail<Core.DTO.Link>("Can't map from a null model");

			var dto = new Core.DTO.Link
			{
				Id = model.Id ?? Guid.Empty,
				CategoryId = model.CategoryId,
				Url = model.Url,
				MandatorId = mandatorId,
				Version = model.Version ?? 1
			};

			return Result.Ok(dto);
		}

		/// <summary>
		/// Either DTO may be null, but not both. Item fields are copied first and link fields are
		/// assigned after, so CategoryId and Url from the link always end up in the model.
		/// </summary>
		public static Result<LinkModel> MapDtoToView(Core.DTO.Link linkDto, Core.DTO.Item itemDto)
		{
			if (linkDto == null && itemDto == null)
				return Result.Fail<LinkModel>("Both source DTOs are null, mapping failed.");

			/* NOTE: Doing this first before any of the DTOs fields; we need to instantiate at least a ItemModel anyway;
			         we then can simply copy the fields from the first mapping to the second (which will overwrite nothing) */
			var model = new LinkModel();

			if (itemDto != null)
			{
				var mapItemResult = ItemMapper.MapDtoToView(itemDto);
				// A failed item mapping fails the whole link mapping, and its message is replaced
				// rather than passed on.
				if (mapItemResult.Failure)
					return Result.Fail<LinkModel>("Item mapping failed");

				Reflection.CopyProperties(mapItemResult.Value, model);
			}

			if (linkDto != null)
			{
				model.CategoryId = linkDto.CategoryId;
				model.Url = linkDto.Url;
			}

			return Result.Ok(model);
		}

		#endregion
	}
}
