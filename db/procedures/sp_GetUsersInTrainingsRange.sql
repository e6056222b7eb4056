-- sp_GetUsersInTrainingsRange @startDate, @endDate: the users who hold a seat (booked, invited, confirmed, present, participated) of an event that
-- takes place (in part) between @startDate and @endDate, with the event
SELECT s.user_id, u.descUserCn AS logon, u.firstname, u.lastname, u.mandator_id, s.training_id, i.title, t.startDate, t.endDate, s.statusCode
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id JOIN v_Users u ON u.intUserCn = s.user_id
LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE t.isCancelled = 0 AND t.startDate <= @endDate AND ifnull(t.endDate, t.startDate) >= @startDate
    AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
ORDER BY t.startDate, u.lastname, u.firstname;
