-- sp_AssignOrganisationUnitsToUser @user_id, @units_data (typeGuidIntPairs: unit, position), @requesting_user_id,
-- @requesting_user_mandator_id, @can_requesting_user_see_all_orgunits, @is_manual_assignment: the user's organisation units
-- become those of @units_data, among the units the requesting user may see (all of his mandator, or those he is manager or
-- delegate of and the units below them); assignments to units he can't see stay.
WITH RECURSIVE visible(id) AS (
    SELECT id FROM tblOrganisationUnits
    WHERE mandator_id = @requesting_user_mandator_id
      AND (@can_requesting_user_see_all_orgunits = 1
           OR id IN (SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @requesting_user_id AND position > 0))
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN visible v ON ou.parent_id = v.id
)
DELETE FROM tblUsersOrganisationUnits
WHERE user_id = @user_id AND organisationunit_id IN (SELECT id FROM visible)
  AND NOT EXISTS (SELECT 1 FROM @units_data d WHERE d."key" = organisationunit_id AND d."value" = position);

INSERT INTO tblUsersOrganisationUnits (user_id, organisationunit_id, position, isManualAssignment)
SELECT DISTINCT @user_id, lower(d."key"), d."value", ifnull(@is_manual_assignment, 1)
FROM @units_data d
JOIN tblOrganisationUnits ou ON ou.id = d."key" AND ou.mandator_id = @requesting_user_mandator_id
WHERE NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits x WHERE x.user_id = @user_id AND x.organisationunit_id = d."key" AND x.position = d."value");
