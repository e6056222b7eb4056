-- sp_UpdateMailTemplate @id, @codekey, @category_id, @activated, @messageSensitivityHeader, @current_user_id: changes a mail template’s code key, category, activation and sensitivity header; 1 when there is no such template
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblMailTemplates WHERE id = @id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
UPDATE tblMailTemplates SET codekey = @codekey, category_id = @category_id, activated = @activated,
    messageSensitivityHeader = @messageSensitivityHeader, modified = getdate(), modifiedBy = @current_user_id
WHERE id = @id;
