-- sp_SaveAppointment @appointment_id, @appointmentType_id, @mandator_id, @intUserCn, @title, @description, @location, @url, @start_date, @end_date, @bufferBefore, @bufferAfter, @eventType_id, @reason, @instructions, @calendarColor, @room_id, @user_id: creates or changes an appointment (an absence or room reservation) of the user
UPDATE tblAppointments SET appointmentType_id = @appointmentType_id, mandator_id = @mandator_id, intUserCn = @intUserCn, title = @title,
    description = @description, location = @location, url = @url, start_date = @start_date, end_date = @end_date,
    bufferBefore = @bufferBefore, bufferAfter = @bufferAfter, eventType_id = @eventType_id, reason = @reason,
    instructions = @instructions, calendarColor = @calendarColor, room_id = @room_id, modified = getdate(), modifiedBy = @user_id
WHERE id = @appointment_id;
INSERT INTO tblAppointments (id, appointmentType_id, mandator_id, intUserCn, title, description, location, url, start_date, end_date,
    bufferBefore, bufferAfter, eventType_id, reason, instructions, calendarColor, room_id, created, createdBy)
SELECT @appointment_id, @appointmentType_id, @mandator_id, @intUserCn, @title, @description, @location, @url, @start_date, @end_date,
    @bufferBefore, @bufferAfter, @eventType_id, @reason, @instructions, @calendarColor, @room_id, getdate(), @user_id
WHERE NOT EXISTS (SELECT 1 FROM tblAppointments WHERE id = @appointment_id);
