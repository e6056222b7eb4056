-- sp_GetAppointment @appointment_id: an appointment with the names of who created and changed it
SELECT a.id, a.appointmentType_id, a.mandator_id, a.intUserCn, a.title, a.description, a.location, a.url,
    a.start_date, a.end_date, a.bufferBefore, a.bufferAfter, a.eventType_id, a.reason, a.instructions, a.calendarColor, a.room_id,
    a.created, a.createdBy AS createdBy_user_id, cu.firstname || ' ' || cu.lastname AS createdBy,
    a.modified, a.modifiedBy AS modifiedBy_user_id, mu.firstname || ' ' || mu.lastname AS modifiedBy
FROM tblAppointments a
LEFT JOIN tableUsers cu ON cu.intUserCn = a.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = a.modifiedBy
WHERE a.id = @appointment_id;
