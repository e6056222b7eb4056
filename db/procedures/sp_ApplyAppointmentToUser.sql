-- sp_ApplyAppointmentToUser @appointment_id, @user_id: applies an appointment to a user
INSERT INTO tblAppointmentsUsers (appointment_id, user_id)
SELECT @appointment_id, @user_id
WHERE NOT EXISTS (SELECT 1 FROM tblAppointmentsUsers WHERE appointment_id = @appointment_id AND user_id = @user_id);
