-- sp_GetDocument @id, @folderName, @mandator_id, @user_id, @version: the document (by id, else by the folder of its material) of the mandator in the given version (else the current one), then its item row
SELECT d.id AS [@document_id] FROM tblDocuments d
WHERE d.mandator_id = @mandator_id AND ((@id IS NOT NULL AND d.id = @id) OR (@id IS NULL AND d.folderName = @folderName))
ORDER BY d.isTempVersion DESC, d.version;
SELECT CASE WHEN @version IS NOT NULL THEN @version
       ELSE (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = @document_id AND x.isTempVersion = 0) END AS [@document_version];
SELECT d.id, d.mandator_id, d.folderName, d.href, d.weight, d.version, d.importedDate, d.importedBy_user_id,
       d.readConfirmation, d.emailAddresses, d.sendReadConfirmationMail
FROM tblDocuments d WHERE d.id = @document_id AND d.version = @document_version;
SELECT i.* FROM tblItems i WHERE i.id = @document_id AND i.version = @document_version;
