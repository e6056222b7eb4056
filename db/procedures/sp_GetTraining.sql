-- sp_GetTraining @mandator_id, @training_id, @version, @user_id: an event with its item data, its title's data, its seats (seatCount, bookedUserCount, waitingCount, ...) and, with user_id, that user's status
SELECT t.*, t.id AS training_id, t.organizer_id AS organizer, i.title, i.titleForLearners, i.tag, i.description,
    ti.title AS trainingTitle, tt.workflow, tt.protocolType_id, tt.department, tt.test_id, tt.allowReservation,
    s.seatCount, s.bookedUserCount, s.bookedUserCount AS bookedAllMandatorsUserCount, s.waitingCount,
    0 AS releasedSeatCount, 0 AS overBookedUserCount, 0 AS globalSeatCount,
    CAST(0 AS bit) AS multiAssignment, CAST(0 AS bit) AS seatsReservedOnMandator,
    (SELECT u.statusCode FROM vUserTrainingLastStatus u WHERE u.training_id = t.id AND u.user_id = @user_id) AS statusCode
FROM tblTrainings t JOIN vTrainingSeats s ON s.training_id = t.id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
WHERE t.id = @training_id;
