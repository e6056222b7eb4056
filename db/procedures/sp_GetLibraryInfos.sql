-- sp_GetLibraryInfos @targetGroupId: the library entries (documents) of the target group: id, title, library type,
-- address and weight of each entry's current version, by weight and title.
SELECT i.id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, d.libraryType, d.href, d.weight
FROM tblLibraryTargetGroups lt
JOIN vItemsCurrent i ON i.id = lt.library_id AND i.deleted IS NULL
JOIN tblDocuments d ON d.id = i.id AND d.version = (SELECT MAX(x.version) FROM tblDocuments x WHERE x.id = i.id)
WHERE lt.targetGroup_id = CAST(@targetGroupId AS int)
ORDER BY d.weight, i.title;

SELECT 0 AS [@RETURN_VALUE];
