-- sp_GetTrainingFeedbackStats @mandatorId, @trainingTitleId, @trainingEventId, @trainerId, @startDate, @endDate, @orgUnitIds, @targetGroupIds: (for sp_GetTrainingTitleFeedbackStats, sp_GetTrainingEventFeedbackStats and sp_GetTrainingPollStats) per event (of the title
-- @trainingTitleId, only @trainingEventId, only those the trainer @trainerId trains; with neither a title nor an event: those of the mandator) the participants (users of the mandator who took part, of any without one; only users of the units @orgUnitIds and of the target groups @targetGroupIds when they have rows) and their feedbacks finished in the period: participantCount, feedbackCount, averageScore
SELECT t.id AS training_id, t.trainingTitle_id, i.title, t.startDate, t.endDate,
    CAST(COUNT(s.user_id) AS int) AS participantCount,
    CAST(COUNT(f.finished) AS int) AS feedbackCount,
    CAST(AVG(CASE WHEN f.finished IS NOT NULL THEN f.score END) AS float) AS averageScore
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN (vUserTrainingLastStatus s JOIN tableUsers u ON u.intUserCn = s.user_id AND (@mandatorId IS NULL OR u.mandator_id = @mandatorId))
    ON s.training_id = t.id AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN @orgUnitIds o ON o.id = uo.organisationunit_id WHERE uo.user_id = s.user_id))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = s.user_id))
LEFT JOIN tblTrainingFeedback f ON f.training_id = t.id AND f.user_id = s.user_id AND f.finished IS NOT NULL
    AND (@startDate IS NULL OR f.finished >= @startDate) AND (@endDate IS NULL OR f.finished <= @endDate)
WHERE (@trainingEventId IS NULL OR t.id = @trainingEventId) AND (@trainingTitleId IS NULL OR t.trainingTitle_id = @trainingTitleId)
    AND (@trainingEventId IS NOT NULL OR @trainingTitleId IS NOT NULL OR @mandatorId IS NULL OR t.mandator_id = @mandatorId)
    AND (@trainerId IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsTrainers x WHERE x.training_id = t.id AND x.trainer_id = @trainerId))
GROUP BY t.id, t.trainingTitle_id, i.title, t.startDate, t.endDate
ORDER BY t.startDate;
