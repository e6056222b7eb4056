-- sp_CreateText @codekey, @mandator_id, @language_id, @text, @addNewLine: stores the text of that type of the mandator
-- in that language (replacing the one there); with @addNewLine = 1 the text is added to it on a new line.
INSERT INTO tblTexts (mandator_id, codekey, language_id, text)
VALUES (@mandator_id, @codekey, @language_id, @text)
ON CONFLICT (mandator_id, codekey, language_id) DO UPDATE SET
    text = CASE WHEN @addNewLine = 1 AND text IS NOT NULL THEN text || char(13) || char(10) || excluded.text ELSE excluded.text END;
