-- sp_RemoveAuthorizedUserFromTargetGroup @user_id, @targetGroup_id: the user no longer manages the target group.
DELETE FROM tblTargetGroupManagers WHERE user_id = @user_id AND targetGroup_id = @targetGroup_id;

SELECT 0 AS [@RETURN_VALUE];
