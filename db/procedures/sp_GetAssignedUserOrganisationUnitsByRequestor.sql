-- sp_GetAssignedUserOrganisationUnitsByRequestor @user_id, @requesting_user_id, @requesting_user_mandator_id,
-- @can_requesting_user_see_all_orgunits: the organisation units of the user and his positions in them, among the units the
-- requesting user may see (all of his mandator, or those he is manager or delegate of and the units below them).
WITH RECURSIVE visible(id) AS (
    SELECT id FROM tblOrganisationUnits
    WHERE mandator_id = @requesting_user_mandator_id
      AND (@can_requesting_user_see_all_orgunits = 1
           OR id IN (SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @requesting_user_id AND position > 0))
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN visible v ON ou.parent_id = v.id
)
SELECT uo.organisationunit_id AS organisationUnit_id, uo.position
FROM tblUsersOrganisationUnits uo
WHERE uo.user_id = @user_id AND uo.organisationunit_id IN (SELECT id FROM visible);
