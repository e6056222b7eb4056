-- sp_UpdateMailTemplateContents @mandator_id, @codekey, @language_id, @subject, @body, @current_user_id: the mandator’s own subject and body of the template in the language
DELETE FROM tblMailTemplateContents WHERE mandator_id = @mandator_id AND codekey = @codekey AND language_id = @language_id;
INSERT INTO tblMailTemplateContents (mandator_id, codekey, language_id, subject, body, modified, modifiedBy)
VALUES (@mandator_id, @codekey, @language_id, @subject, @body, getdate(), @current_user_id);
