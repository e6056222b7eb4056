-- sp_ApplyAuthorizedUserToTargetGroup @user_id, @targetGroup_id, @checkIfAuthorizedForAllTGs: makes the user a manager of
-- the target group (unless he is one); with @checkIfAuthorizedForAllTGs = 1 only if the target group exists.
INSERT INTO tblTargetGroupManagers (user_id, targetGroup_id)
SELECT @user_id, @targetGroup_id
WHERE NOT EXISTS (SELECT 1 FROM tblTargetGroupManagers WHERE user_id = @user_id AND targetGroup_id = @targetGroup_id)
  AND (ifnull(@checkIfAuthorizedForAllTGs, 0) = 0 OR EXISTS (SELECT 1 FROM tblTargetGroups WHERE id = @targetGroup_id));

SELECT 0 AS [@RETURN_VALUE];
