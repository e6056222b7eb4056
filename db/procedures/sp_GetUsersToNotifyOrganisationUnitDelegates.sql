-- sp_GetUsersToNotifyOrganisationUnitDelegates @reason, @mandator_id, @user_id: the delegates (position 2) of the organisation units of the user, with their business mail address, as mail recipients for that reason
SELECT DISTINCT u.intUserCn AS user_id, u.descUserCn AS logonname, u.firstname, u.lastname, c.email, u.gender, u.language_id, @reason AS reason
FROM tblUsersOrganisationUnits uo
JOIN tblUsersOrganisationUnits d ON d.organisationunit_id = uo.organisationunit_id AND d.position = 2
JOIN v_Users u ON u.intUserCn = d.user_id AND u.mandator_id = @mandator_id
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE uo.user_id = @user_id AND uo.position = 0 AND u.blocked = 0
ORDER BY u.descUserCn;
