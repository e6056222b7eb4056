-- sp_GetTargetGroupsForOrgUnits @current_user_id, @mandator_id, @tgm_user_id, @orgUnitIds (typeGuidList),
-- @childManagersOnly: the mandator's target groups that hold users of the organisation units @orgUnitIds and of the
-- units below them (with @childManagersOnly 1 of those units themselves only); without units, of the units the current
-- user is manager or delegate of (and below them); with @tgm_user_id only the target groups that user owns or manages;
-- id, title.
WITH RECURSIVE chosen(id) AS (
    SELECT id FROM @orgUnitIds
    UNION SELECT organisationunit_id FROM tblUsersOrganisationUnits
          WHERE user_id = @current_user_id AND position > 0 AND NOT EXISTS (SELECT 1 FROM @orgUnitIds)
), units(id) AS (
    SELECT id FROM chosen
    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN units u ON ou.parent_id = u.id
    WHERE ifnull(@childManagersOnly, 0) = 0 AND ou.deleted = 0
)
SELECT tg.id, tg.title
FROM tblTargetGroups tg
WHERE tg.mandator_id = @mandator_id
  AND EXISTS (SELECT 1 FROM tblUsersTargetGroups utg JOIN tblUsersOrganisationUnits uo ON uo.user_id = utg.UserCn
              WHERE utg.targetGroup_id = tg.id AND uo.organisationunit_id IN (SELECT id FROM units))
  AND (@tgm_user_id IS NULL OR tg.owner_id = @tgm_user_id
       OR tg.id IN (SELECT targetGroup_id FROM tblTargetGroupManagers WHERE user_id = @tgm_user_id))
ORDER BY tg.title;
