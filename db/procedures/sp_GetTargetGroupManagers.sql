-- sp_GetTargetGroupManagers @targetGroup_id: the managers of the target group (user id, first and last name, login).
SELECT m.user_id, u.firstname AS Vorname, u.lastname AS Nachname, u.descUserCn
FROM tblTargetGroupManagers m
JOIN v_Users u ON u.intUserCn = m.user_id
WHERE m.targetGroup_id = @targetGroup_id
ORDER BY u.lastname, u.firstname;
