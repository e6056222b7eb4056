-- sp_GetDocument @id, @folderName, @mandator_id, @user_id, @version: the document of the mandator (by id, else by the folder of its material; its current row, with @version the latest one not above it), then its item row in the given version (else the current one); an item the user may not see (deleted) gives nothing
SELECT DISTINCT d.id AS [@document_id] FROM tblDocuments d
WHERE d.mandator_id = @mandator_id AND ((@id IS NOT NULL AND d.id = @id) OR (@id IS NULL AND d.folderName = @folderName));
SELECT d.id, d.mandator_id, d.folderName, d.href, d.weight, d.version, d.importedDate, d.importedBy_user_id,
       d.readConfirmation, d.emailAddresses, d.sendReadConfirmationMail
FROM tblDocuments d
WHERE d.id = @document_id
  AND d.version = (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = d.id AND (@version IS NULL OR x.version <= @version))
  AND EXISTS (SELECT 1 FROM vItemsCurrent i WHERE i.id = d.id AND (i.deleted IS NULL OR i.createdBy_user_id = @user_id));
SELECT i.* FROM tblItems i
WHERE i.id = @document_id
  AND ((@version IS NULL AND i.isTempVersion = 0 AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
