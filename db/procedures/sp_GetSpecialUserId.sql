-- sp_GetSpecialUserId @mandant_id, @userType: the id of the mandator's technical user of that type (script 1, system 2).
SELECT intUserCn AS user_id
FROM tableUsers
WHERE mandator_id = @mandant_id AND userType = CAST(@userType AS int) AND deleted = 0
ORDER BY intUserCn
LIMIT 1;
