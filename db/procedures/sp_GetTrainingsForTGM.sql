-- sp_GetTrainingsForTGM @user_id: the events (not cancelled) in which users of the target groups the user owns or manages have a status, with the number of those users (targetGroupUsers), by start date
SELECT t.id, t.trainingTitle_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, t.location, t.startDate, t.endDate,
    CAST(COUNT(DISTINCT s.user_id) AS int) AS targetGroupUsers
FROM tblTrainings t JOIN vUserTrainingLastStatus s ON s.training_id = t.id
JOIN tblUsersTargetGroups ut ON ut.UserCn = s.user_id JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE t.isCancelled = 0
    AND (tg.owner_id = @user_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @user_id))
GROUP BY t.id, t.trainingTitle_id, i.title, i.titleForLearners, i.tag, t.location, t.startDate, t.endDate
ORDER BY t.startDate;
