-- sp_CreateTargetGroupTempVersion @versioning_id, @title, @titleForLearners, @description, @mandator_id, @current_user_id,
-- @visibleOnStartPage, @noTestExpirationAlert, @owner_id, @right_global, @id OUTPUT, @version OUTPUT: puts a new temporary
-- version of the target group @versioning_id into tblTargetGroups_temp (see sp_CommitVersion); @id: the target group's id
-- (a new one for a new target group), @version: the new version number. Without an owner its creator owns it.
SELECT coalesce((SELECT id FROM tblTargetGroups WHERE versioning_id = @versioning_id), @id,
    (SELECT ifnull(MAX(id), 0) + 1 FROM (SELECT id FROM tblTargetGroups UNION ALL SELECT id FROM tblTargetGroups_temp))) AS [@id];
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (
    SELECT version FROM tblTargetGroups WHERE versioning_id = @versioning_id
    UNION ALL SELECT version FROM tblTargetGroups_temp WHERE versioning_id = @versioning_id COLLATE NOCASE)) AS [@version];

INSERT INTO tblTargetGroups_temp (id, versioning_id, version, mandator_id, title, titleForLearners, description,
    visibleOnStartPage, noTestExpirationAlert, owner_id, right_global, defaultforlibrary, created, createdBy, modified, modifiedBy)
SELECT @id, lower(@versioning_id), @version, @mandator_id, @title, @titleForLearners, @description,
    ifnull(@visibleOnStartPage, 0), ifnull(@noTestExpirationAlert, 0),
    coalesce(nullif(@owner_id, 0), (SELECT owner_id FROM tblTargetGroups WHERE id = @id), @current_user_id), ifnull(@right_global, 0),
    ifnull((SELECT defaultforlibrary FROM tblTargetGroups WHERE id = @id), 0),
    ifnull((SELECT created FROM tblTargetGroups WHERE id = @id), getdate()),
    ifnull((SELECT createdBy FROM tblTargetGroups WHERE id = @id), @current_user_id),
    getdate(), @current_user_id;

SELECT 0 AS [@RETURN_VALUE];
