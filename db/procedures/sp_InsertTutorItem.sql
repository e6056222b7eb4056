-- sp_InsertTutorItem @user_id, @item_id, @sortOrder: makes the user a tutor of the item at the place @sortOrder (a
-- tutor already there keeps the tutorship and gets the new place). Return status 0; 1 when there is no such user
-- (not deleted).
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND deleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

INSERT INTO tblItemTutors (item_id, user_id, sortOrder)
SELECT @item_id, @user_id, ifnull(@sortOrder, 0) WHERE @RETURN_VALUE = 0
ON CONFLICT (item_id, user_id) DO UPDATE SET sortOrder = excluded.sortOrder;
