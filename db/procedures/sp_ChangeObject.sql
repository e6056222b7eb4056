-- sp_ChangeObject @id (in/out), @objectType, @mandator_id, @title, @titleForLearners, @description, @current_user_id,
-- @version (out): creates the object (no @id: version 1) or saves its change as a new version; @version receives it.
SELECT lower(ifnull(@id, newid())) AS [@id];
SELECT ifnull((SELECT MAX(version) FROM tblObjects WHERE id = @id), 0) + 1 AS [@version];

INSERT INTO tblObjects (id, version, isTempVersion, mandator_id, objectType, title, titleForLearners, description,
    created, createdBy_user_id, modified, modifiedBy_user_id)
SELECT @id, @version, 0, @mandator_id, @objectType, @title, @titleForLearners, @description,
       ifnull((SELECT MIN(created) FROM tblObjects WHERE id = @id), getdate()),
       ifnull((SELECT createdBy_user_id FROM tblObjects WHERE id = @id AND version = 1), @current_user_id),
       CASE WHEN @version > 1 THEN getdate() END, CASE WHEN @version > 1 THEN @current_user_id END;

SELECT 0 AS [@RETURN_VALUE];
