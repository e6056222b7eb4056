/*
 * Converts content objects between the model and the DTO. The object type is cast to and from its
 * integer id, and MandatorId travels in both directions.
 */
using System;
using System.Runtime.InteropServices;

using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class ObjectMapper
	{
		#region Members

		/// <summary>
		/// Version uses GetValueOrDefault, so a missing version becomes 0, unlike the neighbouring
		/// mappers, which use 1. A missing Id becomes Guid.Empty.
		/// </summary>
		public static Result<Core.DTO.Object> MapViewToDto(ObjectModel model, Guid mandatorId)
		{
			if (model == null)
			{ return Result.Fail<Core.DTO.Object>("Can't map from a null ObjectModel."); }

			var dto = new Core.DTO.Object
			{
				Id = model.Id ?? Guid.Empty,
				MandatorId = mandatorId,
				Title = model.Title,
				TitleForLearners = model.TitleForLearners,
				ObjectType = (int)model.Type,
				Description = model.Description,
				Version = model.Version.GetValueOrDefault()
			};

			return Result.Ok(dto);
		}

		public static Result<ObjectModel> MapDtoToView(Core.DTO.Object obj)
		{
			if (obj == null)
			{ return Result.Fail<ObjectModel>("Can't map from a null object."); }

			// The integer ObjectType is cast back to the enum without validation.
			var mod = new ObjectModel
			{
				Id = obj.Id,
				MandatorId = obj.MandatorId,
				Title = obj.Title,
				TitleForLearners = obj.TitleForLearners,
				Type = (BOObjects.ObjectType)obj.ObjectType,
				Description = obj.Description,
				Version = obj.Version
			};

			return Result.Ok(mod);
		}

		#endregion
	}
}
