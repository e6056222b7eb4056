-- sp_UploadNewFile @id, @mandator_id, @name, @originalFileName, @description, @mimeType, @fileClass, @content, @size, @folder, @user_id: stores a new file
INSERT INTO tblFiles (id, mandator_id, name, originalFileName, description, mimeType, fileClass, content, size, folder, created, createdBy_user_id)
VALUES (@id, @mandator_id, @name, @originalFileName, @description, @mimeType, ifnull(@fileClass, 0), @content, ifnull(@size, 0), @folder, getdate(), @user_id);
