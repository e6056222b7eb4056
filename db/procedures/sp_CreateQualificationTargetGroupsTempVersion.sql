-- sp_CreateQualificationTargetGroupsTempVersion @qualification_id, @targetGroups (typeIntList), @version (out): a temporary version of the qualification's set of target groups (in tblQualificationsTargetGroups_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblQualificationsTargetGroups WHERE qualification_id = @qualification_id
    UNION ALL SELECT version FROM tblQualificationsTargetGroups_temp WHERE qualification_id = @qualification_id COLLATE NOCASE)) AS [@version];
INSERT INTO tblQualificationsTargetGroups_temp (qualification_id, targetGroup_id, version)
SELECT DISTINCT @qualification_id, t.id, @version FROM @targetGroups t;
