-- sp_CreateQualificationTargetGroupsTempVersion @qualification_id, @targetGroups (typeIntList), @version (out): a temporary version of the qualification's set of target groups (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblQualificationsTargetGroups WHERE qualification_id = @qualification_id), 0) + 1 AS [@version];
INSERT INTO tblQualificationsTargetGroups (qualification_id, targetGroup_id, version, isTempVersion)
SELECT DISTINCT @qualification_id, t.id, @version, 1 FROM @targetGroups t;
