-- sp_RemoveMailTemplateContents @mandator_id, @codekey, @language_id, @current_user_id: removes the mandator’s own subject and body of the template in the language
DELETE FROM tblMailTemplateContents WHERE mandator_id = @mandator_id AND codekey = @codekey AND language_id = @language_id;
UPDATE tblMailTemplates SET modified = getdate(), modifiedBy = @current_user_id WHERE mandator_id = @mandator_id AND codekey = @codekey;
