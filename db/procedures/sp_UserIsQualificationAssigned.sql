-- sp_UserIsQualificationAssigned @qualification_id, @user_id: return 1 if the user is in a target group of the
-- qualification (of any not deleted qualification when NULL), else 0
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM tblQualificationsTargetGroups qt
    JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = qt.targetGroup_id AND ut.UserCn = @user_id
    JOIN tblObjects o ON o.id = qt.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL
    WHERE @qualification_id IS NULL OR qt.qualification_id = @qualification_id) THEN 1 ELSE 0 END AS [@RETURN_VALUE];
