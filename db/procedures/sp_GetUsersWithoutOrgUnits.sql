-- sp_GetUsersWithoutOrgUnits @user_ids (typeIntList), @organisationUnit_ids (typeGuidList): those of the users who are
-- in none of the organisation units (user_id).
SELECT DISTINCT u.id AS user_id
FROM @user_ids u
WHERE NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo
                  WHERE uo.user_id = u.id AND uo.organisationunit_id IN (SELECT id FROM @organisationUnit_ids))
ORDER BY u.id;
