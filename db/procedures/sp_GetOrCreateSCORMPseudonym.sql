-- sp_GetOrCreateSCORMPseudonym @UserID: the pseudonym of the user in pseudonymised SCORM data, made on first use
INSERT INTO tblSCORMPseudonyms (user_id, pseudonym)
SELECT @UserID, newid()
WHERE NOT EXISTS (SELECT 1 FROM tblSCORMPseudonyms WHERE user_id = @UserID);
SELECT pseudonym FROM tblSCORMPseudonyms WHERE user_id = @UserID;
