-- sp_AssignTargetGroupToQualification @id, @targetGroupId: adds the target group to the qualification's committed set
INSERT INTO tblQualificationsTargetGroups (qualification_id, targetGroup_id, version, isTempVersion)
SELECT @id, @targetGroupId, ifnull((SELECT MAX(version) FROM tblQualificationsTargetGroups WHERE qualification_id = @id AND isTempVersion = 0), 1), 0
WHERE NOT EXISTS (SELECT 1 FROM tblQualificationsTargetGroups WHERE qualification_id = @id AND targetGroup_id = @targetGroupId AND isTempVersion = 0);
