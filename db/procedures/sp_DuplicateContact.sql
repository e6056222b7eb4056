-- sp_DuplicateContact @id, @duplicate_id OUTPUT: copies a contact (name, description, telephone number, mail address, photo) as a new contact of the same mandator, of no item or topic area yet; answers the copy's id (NULL when there is no such contact)
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblContacts WHERE id = @id) THEN newid() END AS [@duplicate_id];
INSERT INTO tblContacts (id, mandator_id, name, description, telephoneNumber, email, foto_file_id)
SELECT @duplicate_id, c.mandator_id, c.name, c.description, c.telephoneNumber, c.email, c.foto_file_id
FROM tblContacts c WHERE c.id = @id AND @duplicate_id IS NOT NULL;
