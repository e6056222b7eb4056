-- sp_GetAppointmentsTargetGroups @appointment_id: the target groups an appointment is applied to
SELECT at.targetGroup_id, tg.title, ifnull(tg.titleForLearners, tg.title) AS titleForLearners
FROM tblAppointmentsTargetGroups at JOIN tblTargetGroups tg ON tg.id = at.targetGroup_id
WHERE at.appointment_id = @appointment_id ORDER BY tg.title;
