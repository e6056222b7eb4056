-- sp_DeleteVeldabexContactPhysical @id: deletes the contact and takes it off the items and topic areas that name it.
UPDATE tblItems SET contact_id = NULL WHERE contact_id = @id;
UPDATE tblTopicAreas SET contact_id = NULL WHERE contact_id = @id;
DELETE FROM tblContacts WHERE id = @id;

SELECT 0 AS [@RETURN_VALUE];
