-- sp_GetResources @resourceId: the texts of a localized text id, one per language
SELECT id, language_id, text FROM tblResources WHERE id = @resourceId ORDER BY language_id;
