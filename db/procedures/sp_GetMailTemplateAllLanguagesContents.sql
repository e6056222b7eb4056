-- sp_GetMailTemplateAllLanguagesContents @mandator_id, @codekey: the mandator’s own subjects and bodies of the template, one per language
SELECT language_id, subject, body FROM tblMailTemplateContents
WHERE mandator_id = @mandator_id AND codekey = @codekey ORDER BY language_id;
