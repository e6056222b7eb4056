-- sp_GetPreDeletionStatuses @DailyLog_id, @SearchText, @SearchPattern, @item_id, @itemType_id, @PageIndex, @RecordsPerPage, @totalRecords OUTPUT: one page (@PageIndex from 0) of the statuses a pre-deletion run handed to archived users that they still hold, with their original user and their item, filtered by the global search (its first word and the rest, LIKE patterns, each in the user's login or names or in the item's title), the item and the item type, by user and date
DROP TABLE IF EXISTS temp.preDeletedFound;
CREATE TEMP TABLE preDeletedFound AS
SELECT h.id AS status_id, p.dailyLog_id, ou.intUserCn AS user_id, ou.descUserCn AS userName, ou.firstname, ou.lastname,
    a.archivedUser_id, h.item_id, i.title AS itemTitle, i.itemType_id, h.status, h.startDate AS statusDate
FROM tblPreDeletionDetail p
JOIN tblStatusUserItemHistory h ON h.id = p.status_id
JOIN tblArchivedUsers a ON a.archivedUser_id = h.user_id
JOIN tableUsers ou ON ou.intUserCn = a.user_id
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE p.dailyLog_id = @DailyLog_id
  AND (@item_id IS NULL OR h.item_id = @item_id) AND (@itemType_id IS NULL OR i.itemType_id = @itemType_id)
  AND (@SearchText IS NULL OR ou.descUserCn LIKE @SearchText OR ou.firstname LIKE @SearchText
       OR ou.lastname LIKE @SearchText OR i.title LIKE @SearchText)
  AND (@SearchPattern IS NULL OR ou.descUserCn LIKE @SearchPattern OR ou.firstname LIKE @SearchPattern
       OR ou.lastname LIKE @SearchPattern OR i.title LIKE @SearchPattern);

SELECT count(*) AS [@totalRecords] FROM temp.preDeletedFound;

SELECT status_id, dailyLog_id, user_id, userName, firstname, lastname, archivedUser_id, item_id, itemTitle, itemType_id, status, statusDate
FROM temp.preDeletedFound
ORDER BY userName, statusDate
LIMIT ifnull(@RecordsPerPage, -1) OFFSET ifnull(@PageIndex, 0) * ifnull(@RecordsPerPage, 0);

DROP TABLE temp.preDeletedFound;
