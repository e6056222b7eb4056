-- sp_LockUserItemCreate @userId, @lockTimeout, @itemIds (typeGuidList), @succeeded (out): takes the locks of the user
-- on all the items at once: 1 when none of them is held yet (and now they are), else 0 and none is taken.
-- @lockTimeout: the milliseconds SQL Server waits for a lock that is held; the stand-in runs one statement after the
-- other and can not wait for another connection to release a lock, so a held lock fails the call at once.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblUserItemLocks WHERE user_id = @userId AND item_id IN (SELECT id FROM @itemIds))
            THEN 0 ELSE 1 END AS [@succeeded];
INSERT INTO tblUserItemLocks (user_id, item_id, created)
SELECT DISTINCT @userId, id, getdate() FROM @itemIds WHERE @succeeded = 1;
