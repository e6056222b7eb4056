-- sp_RemoveUserFromTargetGroup @intUserId, @intTargetGroup (, @keepDefault, @removingType, @removingExecutedBy, @rule_id):
-- removes the user from the target group; with @keepDefault not from a
-- default target group (defaultforlibrary); with @rule_id (a target group assignment rule removes him) only an assignment
-- a rule made (addingType 6). Each removal is written to the action protocol (ActEditTargetGroup 27) as done by
-- @removingExecutedBy, the way of removing (@removingType, TgAssignmentType) in its description.
INSERT INTO tblActionLog (id, mandator_id, user_id, action, description, logObjectInt_id, logObjectInt2_id, created)
SELECT lower(newid()), tg.mandator_id, @removingExecutedBy, 27,
       'User ' || ut.UserCn || ' removed from target group ' || tg.id || ' (TgAssignmentType ' || ifnull(@removingType, 0)
       || CASE WHEN @rule_id IS NULL THEN '' ELSE ', rule ' || @rule_id END || ')',
       tg.id, ut.UserCn, getdate()
FROM tblUsersTargetGroups ut JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
WHERE ut.UserCn = @intUserId AND ut.targetGroup_id = @intTargetGroup
  AND (ifnull(@keepDefault, 0) = 0 OR tg.defaultforlibrary = 0)
  AND (@rule_id IS NULL OR ut.addingType = 6);

DELETE FROM tblUsersTargetGroups
WHERE UserCn = @intUserId AND targetGroup_id = @intTargetGroup
  AND (ifnull(@keepDefault, 0) = 0 OR NOT EXISTS (SELECT 1 FROM tblTargetGroups tg WHERE tg.id = targetGroup_id AND tg.defaultforlibrary = 1))
  AND (@rule_id IS NULL OR addingType = 6);

SELECT 0 AS [@RETURN_VALUE];
