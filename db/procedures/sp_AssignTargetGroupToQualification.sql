-- sp_AssignTargetGroupToQualification @id, @targetGroupId: adds the target group to the qualification's committed set
INSERT INTO tblQualificationsTargetGroups (qualification_id, targetGroup_id, version)
SELECT @id, @targetGroupId, ifnull((SELECT MAX(version) FROM tblQualificationsTargetGroups WHERE qualification_id = @id), 1)
WHERE NOT EXISTS (SELECT 1 FROM tblQualificationsTargetGroups WHERE qualification_id = @id AND targetGroup_id = @targetGroupId);
