-- sp_GetAppointmentsUsers @appointment_id, @user_id: the users an appointment is applied to (or only the user given)
SELECT au.user_id, u.descUserCn, u.firstname, u.lastname, ifnull(u.firstname || ' ', '') || ifnull(u.lastname, '') AS fullName
FROM tblAppointmentsUsers au JOIN tableUsers u ON u.intUserCn = au.user_id
WHERE au.appointment_id = @appointment_id AND (@user_id IS NULL OR au.user_id = @user_id)
ORDER BY u.descUserCn;
