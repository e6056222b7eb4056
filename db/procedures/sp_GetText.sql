-- sp_GetText @codekey, @mandator_id, @language_id: the text of that type of the mandator in that language.
SELECT text, codekey, language_id
FROM tblTexts
WHERE codekey = @codekey AND mandator_id = @mandator_id AND language_id = @language_id;
