-- sp_CreateDocumentTempVersion @id, @mandator_id, @folderName, @href, @weight, @importedDate, @importedBy_user_id, @readConfirmation, @emailAddresses, @sendReadConfirmationMail, @version (out): a temporary version of the document row (committed by sp_CommitVersion)
SELECT ifnull((SELECT MAX(version) FROM tblDocuments WHERE id = @id), 0) + 1 AS [@version];
INSERT INTO tblDocuments (id, version, isTempVersion, mandator_id, libraryType, folderName, href, weight, importedDate, importedBy_user_id,
    readConfirmation, emailAddresses, sendReadConfirmationMail)
VALUES (@id, @version, 1, @mandator_id, ifnull((SELECT libraryType FROM tblDocuments WHERE id = @id AND version = @version - 1), 1), @folderName, @href,
    ifnull(@weight, 0), ifnull(nullif(@importedDate, '0001-01-01 00:00:00.000'), getdate()), @importedBy_user_id, ifnull(@readConfirmation, 0), @emailAddresses,
    ifnull(@sendReadConfirmationMail, 0));
