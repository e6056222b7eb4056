-- sp_GetTargetGroupsByCurriculum @eduOffer_id, @onlyAssigned, @user_id, @isAuthorizedForAllTargetGroups,
-- @isAuthorizedForAllOUTargetGroups, @onlyAssignedToUser: the target groups of the education offer's mandator (only those
-- assigned to the offer with @onlyAssigned 1; only those the user is in with @onlyAssignedToUser 1) that the user may see
-- (all of them, or those he owns or manages, and with @isAuthorizedForAllOUTargetGroups those his organisation units have
-- a right on); Applied 1 for those assigned to the offer; ordered by title.
SELECT tg.id, tg.title, tg.description,
    CAST(EXISTS (SELECT 1 FROM tblEduOfferTargetGroups e WHERE e.eduOffer_id = @eduOffer_id AND e.targetGroup_id = tg.id) AS int) AS Applied
FROM tblTargetGroups tg
WHERE tg.mandator_id = (SELECT mandator_id FROM tblEduOffers WHERE id = @eduOffer_id ORDER BY version DESC LIMIT 1)
  AND (ifnull(@onlyAssigned, 0) = 0 OR EXISTS (SELECT 1 FROM tblEduOfferTargetGroups e WHERE e.eduOffer_id = @eduOffer_id AND e.targetGroup_id = tg.id))
  AND (ifnull(@onlyAssignedToUser, 0) = 0 OR EXISTS (SELECT 1 FROM tblUsersTargetGroups u WHERE u.UserCn = @user_id AND u.targetGroup_id = tg.id))
  AND (ifnull(@isAuthorizedForAllTargetGroups, 0) = 1 OR tg.owner_id = @user_id
       OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @user_id)
       OR (ifnull(@isAuthorizedForAllOUTargetGroups, 0) = 1 AND EXISTS (
           SELECT 1 FROM tblTargetGroupsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
           WHERE p.targetGroupVersioning_id = tg.versioning_id AND p.permission > 0 AND uo.user_id = @user_id)))
ORDER BY tg.title;
