-- sp_GetUsersToNotifyHigherOuManagers @reason, @user_id: the managers (position 1) of the parent units of the organisation units of the user, with their business mail address, as mail recipients for that reason
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblUsersOrganisationUnits uo
JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id
JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = ou.parent_id AND mo.position = 1
JOIN v_Users u ON u.intUserCn = mo.user_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE uo.user_id = @user_id AND u.blocked = 0 AND u.intUserCn <> @user_id
ORDER BY u.descUserCn;
