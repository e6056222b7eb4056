-- sp_DeleteTextPhysical @codekey, @mandator_id, @language_id: deletes the text of that type (BOText.TextType) of the
-- mandator in that language. Return status 0.
DELETE FROM tblTexts WHERE codekey = @codekey AND mandator_id = @mandator_id AND language_id = @language_id;
