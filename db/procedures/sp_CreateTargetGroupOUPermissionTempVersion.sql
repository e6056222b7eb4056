-- sp_CreateTargetGroupOUPermissionTempVersion @targetGroupid (the target group's versioning id), @ouIds (typeGuidIntPairs:
-- organisation unit, right), @version OUTPUT: puts the organisation unit permissions as a new temporary version into
-- tblTargetGroupsOUPermissions_temp (see sp_CommitVersion), numbered as the newest version of the target group.
SELECT (SELECT ifnull(MAX(version), 0) FROM (
    SELECT version FROM tblTargetGroups WHERE versioning_id = @targetGroupid
    UNION ALL SELECT version FROM tblTargetGroups_temp WHERE versioning_id = @targetGroupid COLLATE NOCASE
    UNION ALL SELECT version FROM tblTargetGroupsOUPermissions WHERE targetGroupVersioning_id = @targetGroupid
    UNION ALL SELECT version + 1 FROM tblTargetGroupsOUPermissions_temp WHERE targetGroupVersioning_id = @targetGroupid COLLATE NOCASE)) AS [@version];

INSERT INTO tblTargetGroupsOUPermissions_temp (targetGroupVersioning_id, organisationUnit_id, permission, version)
SELECT lower(@targetGroupid), lower("key"), "value", @version FROM @ouIds;

SELECT 0 AS [@RETURN_VALUE];
