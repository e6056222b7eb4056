-- sp_GetUsersForAutocomplete @mandator_id, @filter, @maxCount, @organisationUnitPosition, @doesRequireBusinessEmail:
-- the users (not deleted, no technical users) of the mandator (all mandators when NULL) whose login, first or last
-- name contains @filter (any when NULL), holding the position @organisationUnitPosition (OrganisationUnitPosition:
-- 0 employee, 1 manager, 2 delegate) in a unit when given, with a business e-mail when @doesRequireBusinessEmail is 1;
-- at most @maxCount of them (all when NULL), by last name, first name and login. displayName: "last name, first name
-- (login)".
SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname, c.email, u.mandator_id,
    ifnull(u.lastname, '') || ', ' || ifnull(u.firstname, '') || ' (' || u.descUserCn || ')' AS displayName
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.deleted = 0 AND u.userType IS NULL
  AND (@mandator_id IS NULL OR u.mandator_id = @mandator_id)
  AND (@filter IS NULL OR u.descUserCn LIKE '%' || @filter || '%' OR u.firstname LIKE '%' || @filter || '%'
       OR u.lastname LIKE '%' || @filter || '%' OR (ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) LIKE '%' || @filter || '%')
  AND (@organisationUnitPosition IS NULL
       OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = u.intUserCn AND uo.position = @organisationUnitPosition))
  AND (ifnull(@doesRequireBusinessEmail, 0) = 0 OR ifnull(c.email, '') <> '')
ORDER BY u.lastname, u.firstname, u.descUserCn
LIMIT ifnull(@maxCount, -1);
