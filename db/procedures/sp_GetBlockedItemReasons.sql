-- sp_GetBlockedItemReasons @userId, @itemId, @moduleId, @eduOfferId: one row telling why the user can not start the
-- item now (BlockingReasons): its type (ItemTypeId); in the module @moduleId: the item waits for preconditions of the
-- module the user has not passed (isBlockedByItemPrecondition) or lies outside its time in the module
-- (isBlockedByItemTimeRestriction); the module is outside its available time (isBlockedByModuleTimeRestriction), in
-- the education offer @eduOfferId the module (@moduleId, else the item itself) waits for precondition modules not passed
-- (isModuleBlockedByPrecondition, NULL outside an offer), either of them: isModuleBlocked; the user's certificate in the
-- module (else the item) is up for a voluntary renewal (isBlockedByModuleReadyForVoluntaryOverride: 1 new credit points
-- due, 2 the voluntary override date reached, 3 both). isMaxExecutionsExceeded and isLearningPaths stay NULL: the
-- database keeps no limit of test runs and no learning path order.
SELECT r.ItemTypeId, r.isBlockedByItemPrecondition, r.isBlockedByItemTimeRestriction,
       CAST(NULL AS bit) AS isMaxExecutionsExceeded, CAST(NULL AS bit) AS isLearningPaths,
       r.isBlockedByModuleTimeRestriction,
       CAST(r.isBlockedByModuleTimeRestriction = 1 OR ifnull(r.isModuleBlockedByPrecondition, 0) = 1 AS bit) AS isModuleBlocked,
       r.isBlockedByModuleReadyForVoluntaryOverride, r.isModuleBlockedByPrecondition
FROM (
    SELECT i.itemType_id AS ItemTypeId,
           CAST(CASE WHEN @moduleId IS NULL THEN 0 ELSE dbo.fn_IsBlockedByPrecondition(@userId, @moduleId, i.id) END AS bit) AS isBlockedByItemPrecondition,
           CAST(ifnull(mi.availableFrom > getdate() OR mi.availableTo < getdate(), 0) AS bit) AS isBlockedByItemTimeRestriction,
           CAST(ifnull(m.availableFrom > getdate() OR m.availableTo < getdate(), 0) AS bit) AS isBlockedByModuleTimeRestriction,
           CAST((CASE WHEN o.readyForNewCreditPointsDate <= getdate() THEN 1 ELSE 0 END)
              + (CASE WHEN o.voluntaryOverrideDate <= getdate() THEN 2 ELSE 0 END) AS int) AS isBlockedByModuleReadyForVoluntaryOverride,
           CAST(CASE WHEN @eduOfferId IS NULL THEN NULL ELSE dbo.fn_IsBlockedByPrecondition(@userId, @eduOfferId, ifnull(@moduleId, i.id)) END AS int) AS isModuleBlockedByPrecondition
    FROM vItemsCurrent i
    LEFT JOIN tblModuleItems mi ON mi.module_id = @moduleId AND mi.item_id = i.id AND mi.isTempVersion = 0
    LEFT JOIN tblModules m ON m.id = @moduleId AND m.isTempVersion = 0
         AND m.version = (SELECT MAX(x.version) FROM tblModules x WHERE x.id = m.id AND x.isTempVersion = 0)
    LEFT JOIN tblStatusUserItemOverride o ON o.user_id = @userId AND o.item_id = ifnull(@moduleId, i.id)
    WHERE i.id = @itemId
    LIMIT 1
) r;
