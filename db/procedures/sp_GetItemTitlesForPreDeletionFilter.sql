-- sp_GetItemTitlesForPreDeletionFilter @dailyLog_id, @filterText, @offset, @batchSize: a batch of the items (id, title) of the statuses pre-deleted by a run (by any run when none is given) whose title matches the filter (a LIKE pattern), by title
SELECT DISTINCT i.id, i.title
FROM tblPreDeletionDetail p
JOIN tblStatusUserItemHistory h ON h.id = p.status_id
JOIN vItemsCurrent i ON i.id = h.item_id
WHERE (@dailyLog_id IS NULL OR p.dailyLog_id = @dailyLog_id)
  AND (@filterText IS NULL OR i.title LIKE @filterText)
ORDER BY i.title
LIMIT ifnull(@batchSize, -1) OFFSET ifnull(@offset, 0);
