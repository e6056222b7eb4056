-- sp_GetTrainingsTakenByUser @userId, @targetGroupIds, @isAuthorizedForAllTgsContent, @sortOrder, @recordsPerPage, @cursorPos, @recordsInDatabase OUTPUT:
-- a page of the events a user took part in (present, participated), with his status and credited education time. Nothing when @targetGroupIds are given,
-- the user is in none of them and the asking user is not authorized for all (@isAuthorizedForAllTgsContent). @sortOrder (BOTraining.SortSpec): 0/1 title,
-- 2/3 start, 4/5 end, 6/7 status, 10/11 created (the status date); odd descending; recordsInDatabase: all of them
DROP TABLE IF EXISTS temp.trainingsTakenByUser;

CREATE TEMP TABLE trainingsTakenByUser AS
SELECT s.id AS status_id
FROM vUserTrainingLastStatus s
WHERE s.user_id = @userId AND s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR NOT EXISTS (SELECT 1 FROM @targetGroupIds)
        OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = s.user_id));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingsTakenByUser;

SELECT t.id, t.id AS training_id, t.trainingTitle_id, t.mandator_id, i.title, i.titleForLearners, t.startDate, t.endDate, t.location,
    s.user_id, s.statusCode, s.actionTime AS statusDate, s.noCreditpoints, CAST(ifnull(s.educationTime, i.educationTime) AS int) AS educationTime, i.certificate_id
FROM temp.trainingsTakenByUser f JOIN tblUserTrainingStatus s ON s.id = f.status_id JOIN tblTrainings t ON t.id = s.training_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN fn_GetTrainingSortValue(ifnull(@sortOrder, 2), ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, s.statusCode, s.actionTime) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN fn_GetTrainingSortValue(@sortOrder, ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, s.statusCode, s.actionTime) END DESC,
    t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingsTakenByUser;
