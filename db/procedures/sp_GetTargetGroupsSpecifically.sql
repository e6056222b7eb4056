-- sp_GetTargetGroupsSpecifically @user_id, @authorization, @mandator_id, @tgm_user_id: the mandator's target groups the
-- user manages (@authorization = 1), or those he is in (otherwise); with @tgm_user_id only those that user manages too.
SELECT tg.id, tg.title, tg.description
FROM tblTargetGroups tg
WHERE tg.mandator_id = @mandator_id
  AND (CASE WHEN @authorization = 1
            THEN EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @user_id)
            ELSE EXISTS (SELECT 1 FROM tblUsersTargetGroups utg WHERE utg.targetGroup_id = tg.id AND utg.UserCn = @user_id) END)
  AND (@tgm_user_id IS NULL OR @tgm_user_id = @user_id
       OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @tgm_user_id))
ORDER BY tg.title;
