-- sp_GetUserItemRequalificationInfo @user_id, @item_id, @version: the requalification state of the item (of the given
-- version, else the current one) for the user: the item's requalificationPeriodType, newcreditPointsSpanMonths,
-- mainVersion, educationTime, canRescore, hasOnlyModuleScoring (1: the item gives no education time itself, only the
-- modules holding it do), and when the user may acquire its education time anew (readyForNewScoreDate) and when he last
-- did (lastScoreDate); no row for an unknown item
SELECT i.id AS item_id, i.requalificationPeriodType, i.newCreditPointsSpanMonths AS newcreditPointsSpanMonths,
       ifnull(i.mainVersion, i.version) AS mainVersion, i.educationTime, i.canRescore,
       CAST(i.educationTime = 0 AND EXISTS (SELECT 1 FROM tblModuleItems mi JOIN vItemsCurrent m ON m.id = mi.module_id
            WHERE mi.item_id = i.id AND mi.isTempVersion = 0 AND m.educationTime > 0) AS int) AS hasOnlyModuleScoring,
       CAST((SELECT max(o.readyForNewCreditPointsDate) FROM tblStatusUserItemOverride o WHERE o.user_id = @user_id AND o.item_id = i.id) AS datetime) AS readyForNewScoreDate,
       CAST((SELECT max(sc.scoreDate) FROM tblUserItemScores sc WHERE sc.user_id = @user_id AND sc.item_id = i.id) AS datetime) AS lastScoreDate
FROM tblItems i
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
