-- sp_GetFile @id: the stored file with its content
SELECT id, mandator_id, name, originalFileName, description, mimeType, fileClass, size, content, folder, created
FROM tblFiles WHERE id = @id;
