-- fn_GetVisibleTargetGroups(@user_id, @authorizedForAll, @authorizedForAllOU): the ids of the target groups a user may
-- see and assign: all of his mandator when @authorizedForAll is 1 (FcnIsAuthorizedForAllTGs), else those he owns or
-- manages and, when @authorizedForAllOU is 1 (FcnIsAuthorizedForAllTargetGroupOrgUnits), those his organisation units
-- have a right on. Used by the assignment lists of target groups (sp_GetTargetGroupsForAssigning and the like).
SELECT x.id FROM tblTargetGroups x
WHERE x.mandator_id = (SELECT mandator_id FROM tableUsers WHERE intUserCn = @user_id)
  AND (ifnull(@authorizedForAll, 0) = 1 OR x.owner_id = @user_id
       OR x.id IN (SELECT targetGroup_id FROM tblTargetGroupManagers WHERE user_id = @user_id)
       OR (ifnull(@authorizedForAllOU, 0) = 1 AND x.versioning_id IN (
           SELECT p.targetGroupVersioning_id FROM tblTargetGroupsOUPermissions p
           JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
           WHERE p.permission > 0 AND uo.user_id = @user_id)))
