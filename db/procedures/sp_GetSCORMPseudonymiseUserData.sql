-- sp_GetSCORMPseudonymiseUserData @theme_id: whether the theme (its current version) stores its SCORM data under the users' pseudonyms
SELECT CAST(ifnull(doPseudonymiseScormData, 0) AS bit) AS doPseudonymiseScormData FROM tblThemes WHERE id = @theme_id ORDER BY version DESC LIMIT 1;
