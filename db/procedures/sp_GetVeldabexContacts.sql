-- sp_GetVeldabexContacts @mandator_id: the mandator's list of contacts in its order
SELECT c.id, c.mandator_id, c.name, c.description, c.telephoneNumber, c.email, c.foto_file_id, c.sortOrder
FROM tblContacts c
WHERE c.mandator_id = @mandator_id AND c.isVeldabexContact = 1
ORDER BY c.sortOrder, c.name;
