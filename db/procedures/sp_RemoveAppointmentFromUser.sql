-- sp_RemoveAppointmentFromUser @appointment_id, @user_id: removes an appointment from the user (from all its users when none is given)
DELETE FROM tblAppointmentsUsers WHERE appointment_id = @appointment_id AND (@user_id IS NULL OR user_id = @user_id);
