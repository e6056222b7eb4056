-- sp_ImportLibraryEntry @libraryType, @folderName, @href, @description, @title, @titleForLearners, @media_id, @topic_id, @category_ids, @targetGroups, @mandator_id, @user_id, @weight, @language_id: a new library entry (a document: item and document row, version 1) with its categories (media, topic and @category_ids, typeGuidList) and target groups (ids separated by commas)
SELECT newid() AS [@id];
INSERT INTO tblItems (id, version, mandator_id, itemType_id, language_id, title, titleForLearners, description, created, createdBy_user_id, versionCreated, versionCreatedBy_user_id)
VALUES (@id, 1, @mandator_id, 6, @language_id, @title, @titleForLearners, @description, getdate(), @user_id, getdate(), @user_id);
INSERT INTO tblDocuments (id, version, mandator_id, libraryType, folderName, href, weight, importedDate, importedBy_user_id)
VALUES (@id, 1, @mandator_id, ifnull(@libraryType, 0), @folderName, @href, ifnull(@weight, 0), getdate(), @user_id);
INSERT INTO tblLibraryCategories (library_id, category_id)
SELECT DISTINCT @id, c.id FROM tblCategories c
WHERE c.id = @media_id OR c.id = @topic_id OR c.id IN (SELECT id FROM @category_ids);
INSERT INTO tblLibraryTargetGroups (library_id, targetGroup_id)
SELECT @id, t.id FROM tblTargetGroups t
WHERE t.mandator_id = @mandator_id AND (',' || replace(ifnull(@targetGroups, ''), ' ', '') || ',') LIKE '%,' || t.id || ',%';
