-- sp_GetContactInfo @id: the contact (Id, Foto_file_id, Name, Description, Email, TelephoneNumber).
SELECT id AS Id, foto_file_id AS Foto_file_id, name AS Name, description AS Description, email AS Email,
       telephoneNumber AS TelephoneNumber
FROM tblContacts
WHERE id = @id;
