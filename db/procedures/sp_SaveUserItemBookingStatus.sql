-- sp_SaveUserItemBookingStatus @user_id, @item_id, @bookingState, @reason, @expectations, @overnightOption,
-- @currentUser_id: sets the user's booking state for the item (keeping the time of a request).
UPDATE tblUserItemBookings
SET bookingState = @bookingState, reason = ifnull(@reason, reason), expectations = ifnull(@expectations, expectations),
    overnightOption = @overnightOption, modified = getdate(), modifiedBy_user_id = @currentUser_id
WHERE user_id = @user_id AND item_id = @item_id;

INSERT INTO tblUserItemBookings (user_id, item_id, bookingState, reason, expectations, overnightOption, modified,
    modifiedBy_user_id)
SELECT @user_id, @item_id, @bookingState, @reason, @expectations, @overnightOption, getdate(), @currentUser_id
WHERE NOT EXISTS (SELECT 1 FROM tblUserItemBookings WHERE user_id = @user_id AND item_id = @item_id);

SELECT 0 AS [@RETURN_VALUE];
