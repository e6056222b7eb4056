-- sp_GetOrganisationUnitAssignedUsers @mandator_id, @organisationunit_id: the users assigned to the organisation unit with
-- their position (OrganisationUnitPosition) and full name.
SELECT u.intUserCn AS user_id, u.descUserCn,
    CAST(ifnull(u.lastname, '') || ', ' || ifnull(u.firstname, '') AS nvarchar(255)) AS fullUsername, uo.position
FROM tblUsersOrganisationUnits uo
JOIN v_Users u ON u.intUserCn = uo.user_id
WHERE uo.organisationunit_id = @organisationunit_id AND u.mandator_id = @mandator_id
ORDER BY u.lastname, u.firstname;
