-- sp_GetTalnoniaSeminar @id: the Talnonia seminar
SELECT id, mandator_id, title, description, created, createdBy_user_id, changed, changedBy_user_id
FROM tblTalnoniaSeminars WHERE id = @id;
