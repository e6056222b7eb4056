-- sp_GetTrainingsGroupedByTargetGroup @mandatorId, @startDate, @endDate: per target group of the mandator and event (starting in the period when given) the number of the group's users booked, invited or having taken part (userCount), by target group and start date
SELECT tg.id AS targetGroup_id, tg.title AS targetGroupTitle, t.id AS training_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners,
    t.startDate, t.endDate, CAST(COUNT(DISTINCT s.user_id) AS int) AS userCount
FROM tblTargetGroups tg
JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = tg.id
JOIN vUserTrainingLastStatus s ON s.user_id = ut.UserCn
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
JOIN tblTrainings t ON t.id = s.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE tg.mandator_id = @mandatorId AND (@startDate IS NULL OR t.startDate >= @startDate) AND (@endDate IS NULL OR t.startDate <= @endDate)
GROUP BY tg.id, tg.title, t.id, i.title, i.titleForLearners, t.startDate, t.endDate
ORDER BY tg.title, t.startDate;
