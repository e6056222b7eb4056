-- sp_CreateVeldabexContact @id, @mandator_id, @name, @description, @telephoneNumber, @email, @foto_file_id: adds a contact to the mandator's list of contacts (at its end)
INSERT INTO tblContacts (id, mandator_id, name, description, telephoneNumber, email, foto_file_id, isVeldabexContact, sortOrder)
SELECT ifnull(@id, newid()), @mandator_id, @name, @description, @telephoneNumber, @email, @foto_file_id, 1,
    (SELECT ifnull(max(sortOrder), 0) + 1 FROM tblContacts WHERE mandator_id = @mandator_id AND isVeldabexContact = 1);
