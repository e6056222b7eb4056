-- sp_RemoveUsersFromOrganisationUnits @user_ids (typeIntList), @organisationunit_ids (typeGuidList), @defaultOrgUnit: removes
-- the users from the organisation units; a user left without any goes to @defaultOrgUnit as employee (when that unit exists:
-- without Users.DefaultOrganisationUnit the mandator has none, Guid.Empty). Return status: the
-- number of assignments removed.
DELETE FROM tblUsersOrganisationUnits
WHERE user_id IN (SELECT id FROM @user_ids) AND organisationunit_id IN (SELECT id FROM @organisationunit_ids);

SELECT changes() AS [@removed];

INSERT INTO tblUsersOrganisationUnits (user_id, organisationunit_id, position, isManualAssignment)
SELECT DISTINCT u.id, lower(@defaultOrgUnit), 0, 1
FROM @user_ids u
WHERE EXISTS (SELECT 1 FROM tblOrganisationUnits d WHERE d.id = @defaultOrgUnit AND d.deleted = 0) AND NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits x WHERE x.user_id = u.id);

SELECT @removed AS [@RETURN_VALUE];
