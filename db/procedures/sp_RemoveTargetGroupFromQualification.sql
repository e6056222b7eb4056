-- sp_RemoveTargetGroupFromQualification @id, @targetGroupId: removes the target group from the qualification's committed set
DELETE FROM tblQualificationsTargetGroups WHERE qualification_id = @id AND targetGroup_id = @targetGroupId;
