-- sp_CreateContact @id, @mandator_id, @name, @description, @telephoneNumber, @email, @foto_file_id, @item_id,
-- @topicArea_id: creates the contact (of the item or topic area, if given) and sets it as the item's/topic area's contact.
INSERT INTO tblContacts (id, mandator_id, name, description, telephoneNumber, email, foto_file_id, item_id, topicArea_id)
VALUES (@id, @mandator_id, @name, @description, @telephoneNumber, @email, @foto_file_id, @item_id, @topicArea_id);

UPDATE tblItems SET contact_id = @id WHERE @item_id IS NOT NULL AND id = @item_id;
UPDATE tblTopicAreas SET contact_id = @id WHERE @topicArea_id IS NOT NULL AND id = @topicArea_id;

SELECT 0 AS [@RETURN_VALUE];
