-- sp_GetLibraryEntry @id, @mandator_id, @user_id, @language_id: the library entry (current item and document rows) of the mandator, for a user of that mandator; titleForLearners in the language asked for when the entry is written in it, else the title
SELECT d.id, d.libraryType, i.language_id, i.title,
       CASE WHEN ifnull(i.language_id, @language_id) = @language_id THEN ifnull(i.titleForLearners, i.title) ELSE i.title END AS titleForLearners,
       i.titleForLearners AS titleForLearnersAdmin, i.description, d.folderName, d.href, d.weight, d.importedDate, d.importedBy_user_id, i.versionCreated AS changed
FROM tblDocuments d
JOIN vItemsCurrent i ON i.id = d.id
WHERE d.id = @id AND d.mandator_id = @mandator_id
  AND d.version = (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = d.id)
  AND EXISTS (SELECT 1 FROM v_Users u WHERE u.intUserCn = @user_id AND u.mandator_id = @mandator_id);
