-- sp_SetUserAccountExpiry @user_id, @accountExpiresOn: sets the date the user's account expires (NULL: never).
UPDATE tableUsers SET accountExpiresOn = @accountExpiresOn
WHERE intUserCn = @user_id;
