-- sp_ChangeUserLanguage @intUserCn, @Language_ID: sets the user's language (an LCID of tblLanguages). Return status 0;
-- 1 when there is no such language.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblLanguages WHERE id = @Language_ID) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableUsers SET language_id = @Language_ID, modified = getdate()
WHERE intUserCn = @intUserCn AND @RETURN_VALUE = 0;
