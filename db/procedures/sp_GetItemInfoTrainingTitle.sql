-- sp_GetItemInfoTrainingTitle @user_id, @item_id, @mainVersion: what the info page of a training title shows the user: the item (of main version @mainVersion, NULL: the current one) with the title's data,
-- whether the user reserved a seat of it (isReserved), and the number of its published events to come that are not cancelled (upcomingEvents)
SELECT i.id, i.version, i.mainVersion, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description,
    i.educationTime, i.image_file_id, i.trainerInfo, i.cancellationPolicy, i.requirements, tt.workflow, tt.contents, tt.target, tt.approach,
    tt.participants, tt.participantCount, tt.duration, tt.durationMinutes, tt.department, tt.objective, tt.allowReservation, tt.trainingType_id,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblTrainingTitleUserReservations r WHERE r.trainingTitle_id = tt.id AND r.user_id = @user_id) THEN 1 ELSE 0 END AS bit) AS isReserved,
    CAST((SELECT COUNT(*) FROM tblTrainings t WHERE t.trainingTitle_id = tt.id AND t.isPublished = 1 AND t.isCancelled = 0 AND t.startDate > getdate()) AS int) AS upcomingEvents
FROM tblTrainingTitles tt JOIN tblItems i ON i.id = tt.id
WHERE tt.id = @item_id
    AND ((@mainVersion IS NULL AND i.isTempVersion = 0 AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
        OR (i.isTempVersion = 0 AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0 AND x.mainVersion = @mainVersion)));
