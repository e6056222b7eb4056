-- sp_CheckUserExists @mandator_id, @login, @user_id: the user (not deleted) of the mandator with that login other than
-- @user_id (user_id, descUserCn); no result set at all when there is none (the caller asks whether a table came back).
IF EXISTS (SELECT 1 FROM tableUsers WHERE mandator_id = @mandator_id AND descUserCn = @login AND deleted = 0
           AND intUserCn <> ifnull(@user_id, -1))
BEGIN
    SELECT intUserCn AS user_id, descUserCn
    FROM tableUsers
    WHERE mandator_id = @mandator_id AND descUserCn = @login AND deleted = 0 AND intUserCn <> ifnull(@user_id, -1);
END
