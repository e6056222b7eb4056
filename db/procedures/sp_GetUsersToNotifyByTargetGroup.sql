-- sp_GetUsersToNotifyByTargetGroup @reason, @mandator_id, @targetGroup_id: the users of the mandator in the target group with their business mail address, as mail recipients for that reason
SELECT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM v_Users u
JOIN tblUsersTargetGroups ut ON ut.UserCn = u.intUserCn AND ut.targetGroup_id = @targetGroup_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.mandator_id = @mandator_id AND u.blocked = 0
ORDER BY u.descUserCn;
