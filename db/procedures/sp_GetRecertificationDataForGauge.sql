-- sp_GetRecertificationDataForGauge @userId, @mandatorId, @certificationType, @typeIntList (typeIntList): how many of
-- the user's certificates in items of the mandator (not deleted) are in each expiration state (expirationState, count;
-- vUserItemExpiration, without those that never expire) whose certification type is allowed for the mandator
-- (@typeIntList) and among the types of the bit mask @certificationType (bit 1 << type: 6 = fix interval and calendar
-- yearly recurrent).
SELECT CAST(x.expirationState AS int) AS expirationState, CAST(COUNT(*) AS int) AS count
FROM vUserItemExpiration x
JOIN vItemsCurrent i ON i.id = x.item_id AND i.deleted IS NULL AND i.mandator_id = @mandatorId
WHERE x.user_id = @userId AND x.expirationState <> 3
  AND x.certificationType IN (SELECT id FROM @typeIntList)
  AND ((1 << x.certificationType) & @certificationType) <> 0
GROUP BY x.expirationState
ORDER BY x.expirationState;
