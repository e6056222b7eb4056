-- sp_SaveUserItemRequest @user_id, @item_id, @bookingState, @reason, @expectations, @overnightOption, @currentUser_id:
-- saves the user's booking request for the item in that state (the time of the request is kept).
INSERT OR REPLACE INTO tblUserItemBookings (user_id, item_id, bookingState, reason, expectations, overnightOption,
    requested, modified, modifiedBy_user_id)
VALUES (@user_id, @item_id, @bookingState, @reason, @expectations, @overnightOption, getdate(), getdate(), @currentUser_id);

SELECT 0 AS [@RETURN_VALUE];
