-- fn_IsTGManager(@user_id, @targetGroup_id): 1 when the user manages the target group (tblTargetGroupManagers), or any
-- target group when @targetGroup_id is NULL; else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTargetGroupManagers tm WHERE tm.user_id = @user_id
    AND (@targetGroup_id IS NULL OR tm.targetGroup_id = @targetGroup_id)) THEN 1 ELSE 0 END
