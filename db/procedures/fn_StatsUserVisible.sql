-- fn_StatsUserVisible(@user_id, @viewer_id): 1 when the statistics of the viewer may show the user: no viewer given, the viewer's role may see all target groups (function 257, FcnIsAuthorizedForAllTGs, in his mandator), or the user is in a target group the viewer manages or owns; else 0
SELECT CASE WHEN @viewer_id IS NULL
    OR EXISTS (SELECT 1 FROM tableUsers v JOIN tblRolesFunctions rf ON rf.mandator_id = v.mandator_id AND rf.role_id = v.securityId AND rf.function_id = 257 WHERE v.intUserCn = @viewer_id)
    OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
        WHERE ut.UserCn = @user_id AND (tg.owner_id = @viewer_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @viewer_id)))
    THEN 1 ELSE 0 END
