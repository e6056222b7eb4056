-- sp_CheckIfOrganisationUnitManager @user_ids (typeIntList), @organisationUnit_ids (typeGuidList): which of the users
-- are managers or delegates (position 1 or 2) of which of the organisation units (of any unit when no unit is given):
-- one row per user, unit and position (user_id, organisationunit_id, position, title and code key of the unit).
SELECT uo.user_id, uo.organisationunit_id, uo.position, ou.title, ou.codekey
FROM tblUsersOrganisationUnits uo
JOIN tblOrganisationUnits ou ON ou.id = uo.organisationunit_id AND ou.deleted = 0
WHERE uo.position > 0 AND uo.user_id IN (SELECT id FROM @user_ids)
  AND (NOT EXISTS (SELECT 1 FROM @organisationUnit_ids) OR uo.organisationunit_id IN (SELECT id FROM @organisationUnit_ids))
ORDER BY uo.user_id, ou.title, uo.position;
