-- sp_GetTrainingStats @training_id, @mandator_id: one row of counts of the users (of @mandator_id when given) by their status in the event: booked, invited (or acknowledged), waiting, cancelled, participated (present or took part), with the event's seats (seatCount)
SELECT CAST(COUNT(CASE WHEN s.statusCode = 'S30_BOOKED' THEN 1 END) AS int) AS bookedCount,
    CAST(COUNT(CASE WHEN s.statusCode IN ('S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED') THEN 1 END) AS int) AS invitedCount,
    CAST(COUNT(CASE WHEN s.statusCode = 'S27_IS_WAITING' THEN 1 END) AS int) AS waitingCount,
    CAST(COUNT(CASE WHEN s.statusCode IN ('S60_CANCELLED', 'S65_TRAINING_CANCELLED') THEN 1 END) AS int) AS cancelledCount,
    CAST(COUNT(CASE WHEN s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED') THEN 1 END) AS int) AS participatedCount,
    CAST((SELECT seatCount FROM vTrainingSeats WHERE training_id = @training_id) AS int) AS seatCount
FROM vUserTrainingLastStatus s JOIN tableUsers u ON u.intUserCn = s.user_id
WHERE s.training_id = @training_id AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id);
