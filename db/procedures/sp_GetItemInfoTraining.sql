-- sp_GetItemInfoTraining @trainingId, @trainingMainVersion, @userId: what the info page of an event shows (the item of main version @trainingMainVersion, NULL: the current one; its title's data; its seats),
-- with the status of the user @userId in it (statusCode, NULL: none) and whether he is one of its trainers (isTrainer)
SELECT i.id, i.version, i.mainVersion, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description, i.educationTime, i.image_file_id,
    i.trainerInfo, i.cancellationPolicy, i.requirements, t.trainingTitle_id, ti.title AS trainingTitle, tt.contents, tt.target, tt.department, tt.objective,
    t.location, t.startDate, t.endDate, t.latestBookingDate, t.latestCancellation, t.minParticipants, t.maxParticipants, t.maxWaitList,
    t.isPublished, t.isCancelled, t.isClosed, t.isVirtual, t.isMsTeams, t.isHybrid, t.externalLink, t.externalLinkLabel, t.trainingLocation_id,
    t.hintsForParticipants, t.organizationalInfo, s.seatCount, s.bookedUserCount, s.waitingCount, us.statusCode,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id
        WHERE x.training_id = t.id AND tr.user_id = @userId AND tr.isDeleted = 0) THEN 1 ELSE 0 END AS bit) AS isTrainer
FROM tblTrainings t JOIN tblItems i ON i.id = t.id JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
LEFT JOIN vUserTrainingLastStatus us ON us.training_id = t.id AND us.user_id = @userId
WHERE t.id = @trainingId AND i.isTempVersion = 0
    AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = t.id AND x.isTempVersion = 0 AND (@trainingMainVersion IS NULL OR x.mainVersion = @trainingMainVersion));
