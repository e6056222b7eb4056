-- sp_GetMailTemplateContents @mandator_id, @codekey, @language_id: the mandator’s own subject and body of the template in the language
SELECT subject, body, language_id FROM tblMailTemplateContents
WHERE mandator_id = @mandator_id AND codekey = @codekey AND language_id = @language_id;
