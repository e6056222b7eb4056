-- sp_ApplyUsersToOrganisationUnits @user_ids (typeIntList), @organisationunits (typeGuidIntPairs: unit, position),
-- @replaceExistingAssignments, @isManualAssignment, @overrideManualAssignments: assigns the users to the units in those
-- positions; with @replaceExistingAssignments = 1 their other assignments go (manual ones only if
-- @overrideManualAssignments is not 0, or the new assignment is manual). Return status: the number of new assignments.
DELETE FROM tblUsersOrganisationUnits
WHERE ifnull(@replaceExistingAssignments, 0) = 1
  AND user_id IN (SELECT id FROM @user_ids)
  AND NOT EXISTS (SELECT 1 FROM @organisationunits o WHERE o."key" = organisationunit_id AND o."value" = position)
  AND (isManualAssignment = 0 OR ifnull(@overrideManualAssignments, 1) = 1 OR ifnull(@isManualAssignment, 1) = 1);

INSERT INTO tblUsersOrganisationUnits (user_id, organisationunit_id, position, isManualAssignment)
SELECT DISTINCT u.id, lower(o."key"), o."value", ifnull(@isManualAssignment, 1)
FROM @user_ids u CROSS JOIN @organisationunits o
WHERE EXISTS (SELECT 1 FROM tblOrganisationUnits WHERE id = o."key")
  AND NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits x WHERE x.user_id = u.id AND x.organisationunit_id = o."key" AND x.position = o."value");

SELECT changes() AS [@RETURN_VALUE];
