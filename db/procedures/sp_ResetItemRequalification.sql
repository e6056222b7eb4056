-- sp_ResetItemRequalification @Id: the item no longer has a requalification period: the users' requalification data of
-- the item (when they may acquire education time anew, their period start and its kind) are reset
UPDATE tblStatusUserItemOverride SET readyForNewCreditPointsDate = NULL, periodStart = NULL, isInitialPeriod = 0, periodActionType = NULL
WHERE item_id = @Id;
