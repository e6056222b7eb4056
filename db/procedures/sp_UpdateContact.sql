-- sp_UpdateContact @id, @name, @description, @telephoneNumber, @email, @foto_file_id: changes the contact; return
-- status 1 if there is no such contact.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblContacts WHERE id = @id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tblContacts
SET name = @name, description = @description, telephoneNumber = @telephoneNumber, email = @email,
    foto_file_id = @foto_file_id
WHERE id = @id;
