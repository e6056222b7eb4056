-- sp_GetTrainingsByUser @userId, @targetGroupIds, @isAuthorizedForAllTgsContent, @sortOrder, @recordsPerPage, @cursorPos, @includeDeleted, @onlyFinished, @includeCanceled, @includeUserCanceled, @eventTitle, @fromDate, @untilDate, @recordsInDatabase OUTPUT: a page of the events a user has a booking status
-- in, with that status. Without @includeDeleted no archived events, without @includeCanceled no cancelled events, without @includeUserCanceled none the
-- user cancelled; @onlyFinished: only events that ended; @eventTitle: a part of the title; @fromDate / @untilDate: starting in that period. Nothing when
-- @targetGroupIds are given, the user is in none of them and the asking user is not authorized for all (@isAuthorizedForAllTgsContent).
-- @sortOrder (BOTraining.SortSpec): 0/1 title, 2/3 start, 4/5 end, 6/7 status, 10/11 created (the status date); odd descending; recordsInDatabase: all matching
DROP TABLE IF EXISTS temp.trainingsByUser;

CREATE TEMP TABLE trainingsByUser AS
SELECT s.id AS status_id
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE s.user_id = @userId
    AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR NOT EXISTS (SELECT 1 FROM @targetGroupIds)
        OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = s.user_id))
    AND (ifnull(@includeDeleted, 0) = 1 OR t.isArchived = 0)
    AND (ifnull(@includeCanceled, 0) = 1 OR t.isCancelled = 0)
    AND (ifnull(@includeUserCanceled, 0) = 1 OR s.statusCode <> 'S60_CANCELLED')
    AND (ifnull(@onlyFinished, 0) = 0 OR ifnull(t.endDate, t.startDate) < getdate())
    AND (@eventTitle IS NULL OR i.title LIKE '%' || @eventTitle || '%' OR i.titleForLearners LIKE '%' || @eventTitle || '%')
    AND (@fromDate IS NULL OR t.startDate >= @fromDate)
    AND (@untilDate IS NULL OR t.startDate <= @untilDate);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingsByUser;

SELECT t.id, t.id AS training_id, t.trainingTitle_id, t.mandator_id, i.title, i.titleForLearners, t.startDate, t.endDate, t.location, t.isCancelled,
    t.isArchived, s.user_id, s.statusCode, s.actionTime AS statusDate, s.reason, s.noCreditpoints, s.educationTime
FROM temp.trainingsByUser f JOIN tblUserTrainingStatus s ON s.id = f.status_id JOIN tblTrainings t ON t.id = s.training_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN fn_GetTrainingSortValue(ifnull(@sortOrder, 2), ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, s.statusCode, s.actionTime) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN fn_GetTrainingSortValue(@sortOrder, ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, s.statusCode, s.actionTime) END DESC,
    t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingsByUser;
