-- sp_GetMediaItem @id: the media library entry
SELECT id, mandator_id, parent_id, name, mimeType, isDirectory, size, file_id, created, modified FROM tblMedia WHERE id = @id;
