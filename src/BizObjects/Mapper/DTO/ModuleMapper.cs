/*
 * Converts modules between the view model and the DTO. Going to the DTO, it copies scheduling,
 * scoring, notification and display settings, and takes the mandator id and the count-all flag
 * from the caller. Going back, it merges two DTOs: the item DTO is mapped through ItemMapper and
 * its properties copied onto a new ModuleModel, then the module DTO's fields are assigned on top.
 * Either DTO may be null, but not both. With only an item DTO, the module-specific properties keep
 * their defaults. With only a module DTO, the item properties stay unset.
 */
using System;
using System.Runtime.InteropServices;

using WELRODOR.Utils;

using Veldabex.Core;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Mapper.DTO
{
	[ComVisible(true)]
	public static class ModuleMapper
	{
		#region Members

		/// <summary>
		/// CountAllTrainingTitlesForStatus comes from the parameter, not the model. A missing Id
		/// becomes Guid.Empty and a missing Version becomes 1. A null ScoringMode stays null
		/// through the nullable cast.
		/// </summary>
		public static Result<Module> MapViewToDto(ModuleModel model, Guid mandatorId, bool countAllTrainingTitlesForStatus)
		{
			if (model == null)
				return Result.Fail<Module>("Can't map from a null model");

			var dto = new Module
			{
				Id = model.Id ?? Guid.Empty,
				MandatorId = mandatorId,
				Version = model.Version ?? 1,
				SortOrder = model.SortOrder,
				TimeRestrictionType = model.TimeRestrictionType,
				AvailableFromWeeks = model.AvailableFromWeeks,
				AvailableToWeeks = model.AvailableToWeeks,
				AvailableFrom = model.AvailableFrom,
				AvailableTo = model.AvailableTo,
				ScoringMode = (int?)model.ScoringMode,
				AddItemScoreToModuleScore = model.AddItemScoreToModuleScore,
				Participants = model.Participants,
				CourseUnits = model.CourseUnits,
				Trainers = model.Trainers,
				IsCurriculum = model.IsCurriculum,
				Target = model.Target,
				ShowInAppointments = model.ShowInAppointments,
				NotificationEnabled = model.NotificationEnabled,
				NotificationStartWeeks = model.NotificationStartWeeks,
				NotificationEndWeeks = model.NotificationEndWeeks,
				RepeatNotificationInWeeks = model.RepeatNotificationInWeeks,
				AvailabilityNotificationEnabled = model.AvailabilityNotificationEnabled,
				CountAllTrainingTitlesForStatus = countAllTrainingTitlesForStatus,
				ViewMode = model.ViewMode,
				LearningPathBackgroundType = model.LearningPathBackgroundType,
				ChatId = model.ChatId
			};

			return Result.Ok(dto);
		}

		/// <summary>
		/// The order matters: the item copy runs first, so module fields assigned afterwards win
		/// for any property both sources share.
		/// </summary>
		public static Result<ModuleModel> MapDtoToView(Module dto, Item itemDto)
		{
			if (dto == null && itemDto == null)
				return Result.Fail<ModuleModel>("Both source DTOs are null, mapping failed.");

			/* NOTE: Doing this first before any of the DTOs fields; we need to instantiate at least a ItemModel anyway;
				     we then can simply copy the fields from the first mapping to the second (which will overwrite nothing) */
			var model = new ModuleModel();

			if (itemDto != null)
			{
				var mapItemResult = ItemMapper.MapDtoToView(itemDto);
				// The failure message replaces whatever message ItemMapper produced.
				if (mapItemResult.Failure)
					return Result.Fail<ModuleModel>("Item mapping failed");

				Reflection.CopyProperties(mapItemResult.Value, model);
			}

			if (dto != null)
			{
				model.TimeRestrictionType = dto.TimeRestrictionType;
				model.AvailableFromWeeks = dto.AvailableFromWeeks;
				model.AvailableToWeeks = dto.AvailableToWeeks;
				model.AvailableFrom = dto.AvailableFrom;
				model.AvailableTo = dto.AvailableTo;
				// ScoringMode is assigned only when the DTO carries one. A null leaves the model's
				// existing value, whether copied from the item or the default.
				if (dto.ScoringMode.HasValue)
					model.ScoringMode = (BOItems.ScoringMode)dto.ScoringMode.Value;
				model.AddItemScoreToModuleScore = dto.AddItemScoreToModuleScore;
				model.Participants = dto.Participants;
				model.CourseUnits = dto.CourseUnits;
				model.Trainers = dto.Trainers;
				model.Target = dto.Target;
				model.IsCurriculum = dto.IsCurriculum;
				model.ShowInAppointments = dto.ShowInAppointments;
				model.NotificationEnabled = dto.NotificationEnabled;
				model.NotificationStartWeeks = dto.NotificationStartWeeks;
				model.NotificationEndWeeks = dto.NotificationEndWeeks;
				model.RepeatNotificationInWeeks = dto.RepeatNotificationInWeeks;
				model.AvailabilityNotificationEnabled = dto.AvailabilityNotificationEnabled;
				model.ViewMode = dto.ViewMode;
				model.LearningPathBackgroundType = dto.LearningPathBackgroundType;
				model.ChatId = dto.ChatId;
			}

			return Result.Ok(model);
		}

		#endregion Members
	}
}
