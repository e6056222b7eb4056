-- sp_GetMediaItemFromPath @mandator_id, @path: the media library entry (folder or file) at the path (the names in order, typeStringList; empty names ignored; fn_GetMediaItemIdFromPath)
SELECT m.id, m.mandator_id, m.parent_id, m.name, m.mimeType, m.isDirectory, m.size, m.file_id, m.created, m.modified
FROM tblMedia m
WHERE m.id = dbo.fn_GetMediaItemIdFromPath(@mandator_id, @path);
