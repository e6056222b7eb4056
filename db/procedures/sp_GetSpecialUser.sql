-- sp_GetSpecialUser @userName, @mandant_id, @userType: the technical user (script 1, system 2) of the mandator with
-- that login (user_id, descUserCn).
SELECT intUserCn AS user_id, descUserCn, userType
FROM tableUsers
WHERE mandator_id = @mandant_id AND descUserCn = @userName AND userType = CAST(@userType AS int) AND deleted = 0;
