-- sp_ApplyAppointmentToTargetGroups @appointment_id, @targetGroup_ids typeIntList: applies an appointment to the target groups
INSERT INTO tblAppointmentsTargetGroups (appointment_id, targetGroup_id)
SELECT DISTINCT @appointment_id, t.id FROM @targetGroup_ids t
WHERE NOT EXISTS (SELECT 1 FROM tblAppointmentsTargetGroups x WHERE x.appointment_id = @appointment_id AND x.targetGroup_id = t.id);
