-- sp_GetUsersToNotifyOrganisationUnitManagers @reason, @user_id, @exclude_user_manager: the managers (position 1) of the organisation units of the user, with their business mail address, as mail recipients for that reason (without the user himself when @exclude_user_manager)
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblUsersOrganisationUnits uo
JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = uo.organisationunit_id AND mo.position = 1
JOIN v_Users u ON u.intUserCn = mo.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE uo.user_id = @user_id AND uo.position = 0 AND u.blocked = 0 AND (ifnull(@exclude_user_manager, 0) = 0 OR u.intUserCn <> @user_id)
ORDER BY u.descUserCn;
