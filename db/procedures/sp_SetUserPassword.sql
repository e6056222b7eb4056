-- sp_SetUserPassword @intUserCn, @newPassword, @passwordChangedDate, @passwordHistoryLength,
-- @forceEnteringNewPasswordOnLogin, @currentUserId: sets the user's (encrypted) password; the password history keeps the
-- last @passwordHistoryLength passwords. With @forceEnteringNewPasswordOnLogin = 1 the change date is cleared, so the
-- user has to enter a new password on the next login. Return status 0; 1 when there is no such user.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @intUserCn) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableUsers SET
    password = @newPassword,
    passwordChanged = CASE WHEN @forceEnteringNewPasswordOnLogin = 1 THEN NULL ELSE ifnull(@passwordChangedDate, getdate()) END,
    passwordResetLinkId = NULL,
    passwordResetLinkCreated = NULL,
    modified = getdate(),
    modifiedBy = ifnull(@currentUserId, modifiedBy)
WHERE intUserCn = @intUserCn;

INSERT INTO tblUsersPasswordHistory (user_id, password, created)
SELECT @intUserCn, @newPassword, getdate()
WHERE @RETURN_VALUE = 0 AND ifnull(@passwordHistoryLength, 0) > 0;

DELETE FROM tblUsersPasswordHistory
WHERE user_id = @intUserCn
  AND id NOT IN (SELECT id FROM tblUsersPasswordHistory WHERE user_id = @intUserCn
                 ORDER BY id DESC LIMIT max(ifnull(@passwordHistoryLength, 0), 0));
