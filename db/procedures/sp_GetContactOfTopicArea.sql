-- sp_GetContactOfTopicArea @topicArea_id: the contact of a topic area (the one it names)
SELECT c.id, c.mandator_id, c.name, c.description, c.telephoneNumber, c.email, c.foto_file_id
FROM tblTopicAreas t JOIN tblContacts c ON c.id = t.contact_id
WHERE t.id = @topicArea_id;
