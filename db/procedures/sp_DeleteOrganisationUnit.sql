-- sp_DeleteOrganisationUnit @current_user_id, @organisationUnit_id, @mandator_id, @defaultOrgUnit: marks the organisation
-- unit and those below it as deleted; their users go to @defaultOrgUnit (as employees) when they have no other unit left and that unit exists
-- (without Users.DefaultOrganisationUnit the mandator has none, Guid.Empty).
WITH RECURSIVE below(id) AS (
    SELECT id FROM tblOrganisationUnits WHERE id = @organisationUnit_id AND mandator_id = @mandator_id
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id
)
UPDATE tblOrganisationUnits SET deleted = 1, modified = getdate(), modifiedBy = @current_user_id
WHERE id IN (SELECT id FROM below);

INSERT INTO tblUsersOrganisationUnits (user_id, organisationunit_id, position, isManualAssignment)
SELECT DISTINCT uo.user_id, lower(@defaultOrgUnit), 0, 1
FROM tblUsersOrganisationUnits uo JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 1
WHERE EXISTS (SELECT 1 FROM tblOrganisationUnits d WHERE d.id = @defaultOrgUnit AND d.deleted = 0)
  AND NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits x JOIN tblOrganisationUnits o ON o.id = x.organisationunit_id AND o.deleted = 0
                  WHERE x.user_id = uo.user_id);

DELETE FROM tblUsersOrganisationUnits
WHERE organisationunit_id IN (SELECT id FROM tblOrganisationUnits WHERE deleted = 1);

SELECT 0 AS [@RETURN_VALUE];
