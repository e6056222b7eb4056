-- sp_IsUserBlocked @mandator_id, @logon: return status 0 when the user of the mandator with that login may log on,
-- 1 when the user is blocked, 2 when there is no such user, 3 when the user's account has expired.
SELECT CASE
    WHEN NOT EXISTS (SELECT 1 FROM tableUsers WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0) THEN 2
    WHEN EXISTS (SELECT 1 FROM tableUsers WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0 AND blocked <> 0) THEN 1
    WHEN EXISTS (SELECT 1 FROM tableUsers WHERE mandator_id = @mandator_id AND descUserCn = @logon AND deleted = 0
                 AND accountExpiresOn IS NOT NULL AND accountExpiresOn < getdate()) THEN 3
    ELSE 0 END AS [@RETURN_VALUE];
