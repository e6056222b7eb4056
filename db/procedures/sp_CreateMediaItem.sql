-- sp_CreateMediaItem @mandator_id, @name, @parent_id, @mimeType, @isDirectory, @size, @file_id: a new folder or file in the mandator's media library (returns the new row)
SELECT newid() AS [@id];
INSERT INTO tblMedia (id, mandator_id, parent_id, name, mimeType, isDirectory, size, file_id, created)
VALUES (@id, @mandator_id, ifnull(@parent_id, '00000000-0000-0000-0000-000000000000'), @name, @mimeType, ifnull(@isDirectory, 0), ifnull(@size, 0), @file_id, getdate());
SELECT id, mandator_id, parent_id, name, mimeType, isDirectory, size, file_id, created FROM tblMedia WHERE id = @id;
