-- sp_DeleteTargetGroupPhysical @intID: deletes the target group with its user assignments, managers, organisation unit
-- permissions, temporary versions and self-registration links' references.
DELETE FROM tblUsersTargetGroups WHERE targetGroup_id = @intID;
DELETE FROM tblTargetGroupManagers WHERE targetGroup_id = @intID;
DELETE FROM tblSelfRegistrationLinksTargetGroups WHERE targetGroup_id = @intID;
DELETE FROM tblTargetGroupsOUPermissions WHERE targetGroupVersioning_id IN (SELECT versioning_id FROM tblTargetGroups WHERE id = @intID);
DELETE FROM tblTargetGroupsOUPermissions_temp WHERE targetGroupVersioning_id IN (SELECT lower(versioning_id) FROM tblTargetGroups WHERE id = @intID);
DELETE FROM tblTargetGroups_temp WHERE id = @intID;
DELETE FROM tblTargetGroups WHERE id = @intID;

SELECT 0 AS [@RETURN_VALUE];
