-- sp_GetLanguageIDFromIMS @IMS: the language (Language_ID) of an IMS (RFC 3066) language code: the one of that code,
-- else the first of its language part ('en-GB': English).
SELECT id AS Language_ID
FROM tblLanguages
WHERE imsCode = @IMS
   OR lower(substr(imsCode, 1, 2)) = lower(substr(@IMS, 1, 2))
ORDER BY CASE WHEN imsCode = @IMS THEN 0 ELSE 1 END, id
LIMIT 1;
