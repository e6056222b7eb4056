-- sp_GetUserItemHistoryStatus @item_id, @user_id: the user's current (latest) status entry of the item
SELECT id, user_id, item_id, status, score, startDate AS statusDate, session_id
FROM tblStatusUserItemHistory
WHERE item_id = @item_id AND user_id = @user_id
ORDER BY startDate DESC
LIMIT 1;
