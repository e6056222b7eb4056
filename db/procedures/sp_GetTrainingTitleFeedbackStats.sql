-- sp_GetTrainingTitleFeedbackStats @mandatorId, @trainingTitleId, @startDate, @endDate, @orgUnitIds, @targetGroupIds: per event of the title, its participants and their feedbacks, as sp_GetTrainingFeedbackStats counts them
EXEC sp_GetTrainingFeedbackStats @mandatorId = @mandatorId, @trainingTitleId = @trainingTitleId, @startDate = @startDate, @endDate = @endDate
