-- sp_IsDataExchangeBlockedForUser @user_id, @dataExchange_id, @isBlocked OUTPUT: whether the user may not open the information exchange area (item type 5; see fn_IsAreaBlockedForUser)
SELECT dbo.fn_IsAreaBlockedForUser(@user_id, @dataExchange_id, 5) AS [@isBlocked];
