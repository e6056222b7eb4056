-- sp_GetTrainingAgendaEntriesInfo @item_id: the dates of the training event for its info page: one row per entry of its
-- agenda days (day by day, entry by entry; one row with no day when it has no agenda) with the event's startDate,
-- endDate and location (its own, else its training location, else the booked room), the day's number (dayNumber, 0 the first
-- day), whether it is held (active), its start (startTime, on that day) and the entry's duration in minutes.
SELECT t.startDate, t.endDate,
       coalesce(nullif(t.location, ''), l.titleForLearners, l.title, (SELECT r.title FROM tblTrainingLocationRoomBookings b
            JOIN tblTrainingLocationRooms r ON r.id = b.room_id WHERE b.training_id = t.id LIMIT 1)) AS location,
       d.orderId AS dayNumber, d.active,
       CAST(CASE WHEN d.startTime IS NOT NULL THEN date(t.startDate, '+' || d.orderId || ' days') || ' ' || substr(d.startTime, 1, 8) END AS datetime) AS startTime,
       e.duration
FROM tblTrainings t
LEFT JOIN tblTrainingLocations l ON l.id = t.trainingLocation_id
LEFT JOIN tblTrainingAgendaDays d ON d.training_id = t.id
LEFT JOIN tblTrainingAgendaDayEntries e ON e.agendaDay_id = d.id
WHERE t.id = @item_id
ORDER BY d.orderId, e.orderId;
