-- sp_GetQualificationItems @id: the items of the qualification (its committed set) with their current titles and education time
SELECT i.id, i.title, i.itemType_id, i.educationTime, qi.sortOrder
FROM tblQualificationsItems qi
JOIN vItemsCurrent i ON i.id = qi.item_id
WHERE qi.qualification_id = @id
ORDER BY qi.sortOrder, i.title;
