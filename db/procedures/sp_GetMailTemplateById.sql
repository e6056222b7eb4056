-- sp_GetMailTemplateById @id: a mail template by its id
SELECT t.* FROM vMailTemplates t
WHERE t.id = @id;
