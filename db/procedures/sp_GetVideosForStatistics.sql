-- sp_GetVideosForStatistics @mandator_id: the mandator's videos (id, title; not deleted) for the statistics, by title.
SELECT i.id, i.title
FROM vItemsCurrent i
WHERE i.itemType_id = 9 AND i.mandator_id = @mandator_id AND i.deleted IS NULL
ORDER BY i.title;
