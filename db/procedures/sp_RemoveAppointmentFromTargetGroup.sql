-- sp_RemoveAppointmentFromTargetGroup @appointment_id, @targetGroup_id: removes an appointment from the target group (from all when none is given)
DELETE FROM tblAppointmentsTargetGroups WHERE appointment_id = @appointment_id AND (@targetGroup_id IS NULL OR targetGroup_id = @targetGroup_id);
