-- sp_CreateDocumentTempVersion @id, @mandator_id, @folderName, @href, @weight, @importedDate, @importedBy_user_id, @readConfirmation, @emailAddresses, @sendReadConfirmationMail, @version (out): a temporary version of the document row (in tblDocuments_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblDocuments WHERE id = @id
    UNION ALL SELECT version FROM tblDocuments_temp WHERE id = @id COLLATE NOCASE)) AS [@version];
INSERT INTO tblDocuments_temp (id, version, mandator_id, libraryType, folderName, href, weight, importedDate, importedBy_user_id,
    readConfirmation, emailAddresses, sendReadConfirmationMail)
VALUES (@id, @version, @mandator_id, ifnull((SELECT libraryType FROM tblDocuments WHERE id = @id ORDER BY version DESC LIMIT 1), 1), @folderName, @href,
    ifnull(@weight, 0), ifnull(nullif(@importedDate, '0001-01-01 00:00:00.000'), getdate()), @importedBy_user_id, ifnull(@readConfirmation, 0), @emailAddresses,
    ifnull(@sendReadConfirmationMail, 0));
