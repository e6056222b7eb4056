-- sp_GetUserGDVAttributes @user_id: the user's GDV attributes (bdl).
SELECT user_id, bdl
FROM tblUserGDVAttributes
WHERE user_id = @user_id;
