-- sp_GetTrainingsForUser @mandator_id, @targetGroupIds, @isAuthorizedForAllTgsContent, @user_id, @module_id, @title, @status, @year, @sortOrder, @cursorPos, @recordsPerPage, @recordsInDatabase OUTPUT: a page of the published events (not archived) a mandator may use (its own or of titles shared with it) with
-- the user's status in each (statusCode; none yet: S20_BOOKABLE). Filters (each when given): in the module @module_id (the event or its title), a part of
-- the title, the status (a BookingStatus name), starting in @year. Nothing when @targetGroupIds are given, the user is in none of them and the asking user
-- is not authorized for all (@isAuthorizedForAllTgsContent). @sortOrder (BOTraining.SortSpec): 0/1 title, 2/3 start, 4/5 end, 6/7 status, 10/11 created (the status
-- date; odd descending; recordsInDatabase: all matching
DROP TABLE IF EXISTS temp.trainingsForUser;

CREATE TEMP TABLE trainingsForUser AS
SELECT t.id, s.id AS status_id, ifnull(s.statusCode, 'S20_BOOKABLE') AS statusCode
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN vUserTrainingLastStatus s ON s.training_id = t.id AND s.user_id = @user_id
WHERE t.isPublished = 1 AND t.isArchived = 0
    AND (t.mandator_id = @mandator_id OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = t.trainingTitle_id AND m.mandator_id = @mandator_id))
    AND (ifnull(@isAuthorizedForAllTgsContent, 0) = 1 OR NOT EXISTS (SELECT 1 FROM @targetGroupIds)
        OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id WHERE ut.UserCn = @user_id))
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.isTempVersion = 0
        AND (mi.item_id = t.id OR mi.item_id = t.trainingTitle_id)))
    AND (@title IS NULL OR i.title LIKE '%' || @title || '%' OR i.titleForLearners LIKE '%' || @title || '%')
    AND (@year IS NULL OR CAST(strftime('%Y', t.startDate) AS int) = @year);

DELETE FROM temp.trainingsForUser WHERE @status IS NOT NULL AND statusCode <> @status;

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingsForUser;

SELECT t.id, t.id AS training_id, t.trainingTitle_id, t.mandator_id, i.title, i.titleForLearners, t.startDate, t.endDate, t.location, t.latestBookingDate,
    t.isCancelled, t.isClosed, f.statusCode, s.actionTime AS statusDate
FROM temp.trainingsForUser f JOIN tblTrainings t ON t.id = f.id LEFT JOIN tblUserTrainingStatus s ON s.id = f.status_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
ORDER BY CASE WHEN ifnull(@sortOrder, 2) % 2 = 0 THEN fn_GetTrainingSortValue(ifnull(@sortOrder, 2), ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, f.statusCode, s.actionTime) END ASC,
    CASE WHEN @sortOrder % 2 = 1 THEN fn_GetTrainingSortValue(@sortOrder, ifnull(i.titleForLearners, i.title), t.startDate, t.endDate, f.statusCode, s.actionTime) END DESC,
    t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingsForUser;
