-- sp_GetPrintTemplate @mandator_id, @printTemplate_id, @code: the print template of the mandator with that id or code (the caller falls back to the mandator 'default')
SELECT id, mandator_id, code, title, html FROM tblPrintTemplates
WHERE mandator_id = @mandator_id AND (@printTemplate_id IS NULL OR id = @printTemplate_id) AND (@code IS NULL OR code = @code);
