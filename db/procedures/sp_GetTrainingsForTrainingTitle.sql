-- sp_GetTrainingsForTrainingTitle @mandator_id, @trainingTitle_id, @user_id, @multiMandator, @hidePastEvents, @module_id: the events of a title that a learner sees (published, not hidden from learners; of the mandator unless multiMandator),
-- with @hidePastEvents only those still to end, with @module_id only those the module holds (all when it holds the title), by start date; each with its seats (freeSeatsCount, waitListCount, freeWaitListCount; NULL without a limit),
-- the user's status in it (trainingUserStatus), his expectations (bookingExpectations) and overnight stay (overnightStartDate, overnightEndDate, overnightRequired), whether it gives education time (canReceiveScore,
-- potentialUserEducationTime), whether it has a cancellation policy and requirements
SELECT t.id, t.id AS trainingId, ifnull(i.titleForLearners, i.title) AS title, i.titleForLearners, t.startDate, t.endDate, t.location,
    t.latestBookingDate, t.latestCancellation, t.hasOvernightInformation, t.expectationMandatory,
    CAST(CASE WHEN i.educationTime > 0 AND ifnull(t.inheritCreditPoints, 1) = 1 THEN 1 ELSE 0 END AS int) AS canReceiveScore, i.educationTime AS potentialUserEducationTime,
    us.statusCode AS trainingUserStatus, us.expectations AS bookingExpectations,
    CAST(CASE WHEN s.seatCount IS NULL THEN NULL WHEN s.seatCount > s.bookedUserCount THEN s.seatCount - s.bookedUserCount ELSE 0 END AS int) AS freeSeatsCount,
    CAST(s.waitingCount AS int) AS waitListCount,
    CAST(CASE WHEN t.maxWaitList IS NULL THEN NULL WHEN t.maxWaitList > s.waitingCount THEN t.maxWaitList - s.waitingCount ELSE 0 END AS int) AS freeWaitListCount,
    n.nightStartDate AS overnightStartDate, n.nightEndDate AS overnightEndDate, n.required AS overnightRequired,
    CAST(CASE WHEN ifnull(i.cancellationPolicy, '') <> '' THEN 1 ELSE 0 END AS bit) AS cancellationPolicy,
    CAST(CASE WHEN ifnull(i.requirements, '') <> '' THEN 1 ELSE 0 END AS bit) AS requirements
FROM tblTrainings t JOIN vItemsCurrent i ON i.id = t.id JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN vUserTrainingLastStatus us ON us.training_id = t.id AND us.user_id = @user_id
LEFT JOIN tblTrainingHostNightDates n ON n.rowid = (SELECT MIN(x.rowid) FROM tblTrainingHostNightDates x WHERE x.training_id = t.id AND x.user_id = @user_id)
WHERE t.trainingTitle_id = @trainingTitle_id AND t.isPublished = 1 AND t.isHiddenFromLearners = 0
    AND (ifnull(@multiMandator, 0) = 1 OR t.mandator_id = @mandator_id)
    AND (ifnull(@hidePastEvents, 0) = 0 OR ifnull(t.endDate, t.startDate) >= getdate())
    AND (@module_id IS NULL OR EXISTS (SELECT 1 FROM tblModuleItems mi WHERE mi.module_id = @module_id AND mi.isTempVersion = 0 AND mi.item_id IN (t.id, t.trainingTitle_id)))
ORDER BY t.startDate;
