-- sp_TileRecertificationItems @UserId, @MandatorId, @pageIndex, @recordsPerPage, @expirationState, @TypeIntList
-- (typeIntList), @recordsInDatabase (out): one page (0-based) of the user's items of the mandator (not deleted) whose
-- certificate expires (vUserItemExpiration, not those that never expire), of a certification type allowed for the
-- mandator, in the expiration state @expirationState (-1 All: any), the soonest expiring first: id, itemType_id,
-- image_file_id, titleForLearner, description, expirationDate, expirationState.
DROP TABLE IF EXISTS temp.recertificationFound;
CREATE TEMP TABLE recertificationFound AS
SELECT x.item_id
FROM vUserItemExpiration x
JOIN vItemsCurrent i ON i.id = x.item_id AND i.deleted IS NULL AND i.mandator_id = @MandatorId
WHERE x.user_id = @UserId AND x.expirationState <> 3
  AND x.certificationType IN (SELECT id FROM @TypeIntList)
  AND (@expirationState IS NULL OR @expirationState = -1 OR x.expirationState = @expirationState);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.recertificationFound;

SELECT i.id, i.itemType_id, i.image_file_id, ifnull(i.titleForLearners, i.title) AS titleForLearner, i.description,
       x.expirationDate, CAST(x.expirationState AS int) AS expirationState
FROM vUserItemExpiration x
JOIN vItemsCurrent i ON i.id = x.item_id
WHERE x.user_id = @UserId AND x.item_id IN (SELECT item_id FROM temp.recertificationFound)
ORDER BY x.expirationDate, i.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@pageIndex, 0) * ifnull(@recordsPerPage, 0);

DROP TABLE temp.recertificationFound;
