-- sp_GetTargetGroupsForUser @user_id, @current_user_id, @getAllTargetGroups, @isAuthorizedForAllTargetGroups,
-- @isAuthorizedForAllOUTargetGroups: the target groups of the user's mandator with whether he is in them (isAssigned);
-- with @getAllTargetGroups = 0 only those he is in. Without @isAuthorizedForAllTargetGroups only the target groups the
-- current user owns or manages (or, with @isAuthorizedForAllOUTargetGroups, his organisation units have a right on), plus
-- those the user is in.
SELECT tg.id AS TargetGroupID, tg.title, tg.description,
    CAST(CASE WHEN utg.UserCn IS NULL THEN 0 ELSE 1 END AS bit) AS isAssigned, utg.addingType
FROM tblTargetGroups tg
JOIN tableUsers u ON u.intUserCn = @user_id AND u.mandator_id = tg.mandator_id
LEFT JOIN tblUsersTargetGroups utg ON utg.targetGroup_id = tg.id AND utg.UserCn = @user_id
WHERE (ifnull(@getAllTargetGroups, 0) = 1 OR utg.UserCn IS NOT NULL)
  AND (ifnull(@isAuthorizedForAllTargetGroups, 0) = 1 OR utg.UserCn IS NOT NULL OR tg.owner_id = @current_user_id
       OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @current_user_id)
       OR (ifnull(@isAuthorizedForAllOUTargetGroups, 0) = 1 AND EXISTS (
           SELECT 1 FROM tblTargetGroupsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
           WHERE p.targetGroupVersioning_id = tg.versioning_id AND p.permission > 0 AND uo.user_id = @current_user_id)))
ORDER BY tg.title;

SELECT 0 AS [@RETURN_VALUE];
