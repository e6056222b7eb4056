-- fn_IsUserVisibleToUser(@user_id, @viewer_id): 1 when @viewer_id may see @user_id in the training lists: he is an administrator (role 90 or above) or
-- the user himself, the user is in a target group he owns or manages, or in an organisation unit he is manager or delegate of (position 1, 2); else 0
SELECT CASE WHEN @viewer_id IS NULL OR @user_id = @viewer_id
        OR ifnull((SELECT v.securityId FROM tableUsers v WHERE v.intUserCn = @viewer_id), 0) >= 90
        OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id WHERE ut.UserCn = @user_id
            AND (tg.owner_id = @viewer_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @viewer_id)))
        OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo JOIN tblUsersOrganisationUnits mo ON mo.organisationunit_id = uo.organisationunit_id
            WHERE uo.user_id = @user_id AND mo.user_id = @viewer_id AND mo.position IN (1, 2)) THEN 1 ELSE 0 END
