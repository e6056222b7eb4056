-- sp_GetTrainingEventFeedbackStats @mandatorId, @trainingEventId, @startDate, @endDate, @orgUnitIds, @targetGroupIds: the event's participants and their feedbacks, as sp_GetTrainingFeedbackStats counts them
EXEC sp_GetTrainingFeedbackStats @mandatorId = @mandatorId, @trainingEventId = @trainingEventId, @startDate = @startDate, @endDate = @endDate
