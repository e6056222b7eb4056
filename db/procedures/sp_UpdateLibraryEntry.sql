-- sp_UpdateLibraryEntry @id, @libraryType, @href, @description, @title, @titleForLearners, @media_id, @topic_id, @category_ids, @targetGroups, @mandator_id, @user_id, @weight, @language_id: changes the library entry (its current item and document rows), its categories and target groups. Return 1: no such entry.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblDocuments WHERE id = @id AND mandator_id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblItems SET title = @title, titleForLearners = @titleForLearners, description = @description,
    language_id = ifnull(@language_id, language_id), versionCreated = getdate(), versionCreatedBy_user_id = @user_id
WHERE id = @id AND @RETURN_VALUE = 0
  AND isTempVersion = 0 AND version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = @id AND x.isTempVersion = 0);
UPDATE tblDocuments SET libraryType = ifnull(@libraryType, libraryType), href = @href, weight = ifnull(@weight, 0)
WHERE id = @id AND @RETURN_VALUE = 0
  AND version = (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = @id);
DELETE FROM tblLibraryCategories WHERE library_id = @id AND @RETURN_VALUE = 0;
INSERT INTO tblLibraryCategories (library_id, category_id)
SELECT DISTINCT @id, c.id FROM tblCategories c
WHERE @RETURN_VALUE = 0 AND (c.id = @media_id OR c.id = @topic_id OR c.id IN (SELECT id FROM @category_ids));
DELETE FROM tblLibraryTargetGroups WHERE library_id = @id AND @RETURN_VALUE = 0;
INSERT INTO tblLibraryTargetGroups (library_id, targetGroup_id)
SELECT @id, t.id FROM tblTargetGroups t
WHERE @RETURN_VALUE = 0 AND t.mandator_id = @mandator_id AND (',' || replace(ifnull(@targetGroups, ''), ' ', '') || ',') LIKE '%,' || t.id || ',%';
