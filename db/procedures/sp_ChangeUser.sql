-- sp_ChangeUser @intUserId, @intRoleId, @intLanguageID, @intViewDoorpage: changes the role, the language and whether the
-- user sees the door page; a value not given (NULL) stays as it is. Return status 0; 1 when there is no such user
-- (not deleted), 2 when there is no such role.
SELECT CASE
    WHEN NOT EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @intUserId AND deleted = 0) THEN 1
    WHEN @intRoleId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblRoles WHERE id = @intRoleId) THEN 2
    ELSE 0 END AS [@RETURN_VALUE];

UPDATE tableUsers SET
    securityId = coalesce(@intRoleId, securityId),
    language_id = coalesce(@intLanguageID, language_id),
    viewDoorpage = coalesce(CASE WHEN @intViewDoorpage IS NULL THEN NULL WHEN @intViewDoorpage <> 0 THEN 1 ELSE 0 END, viewDoorpage),
    modified = getdate()
WHERE intUserCn = @intUserId AND @RETURN_VALUE = 0;
