-- sp_GetTutorItems @user_id, @itemType, @language_id, @onlyAssigned: the items of the type (100 All: any) of the user's
-- mandator, not deleted, with whether the user is their tutor (isAssigned) and his place among their tutors; with
-- @onlyAssigned 1 only those he is tutor of. @language_id: an item has one text (its title and description in
-- tblItems, in its own language), there are no texts per language to choose from; the item's language is returned.
SELECT i.id, i.itemType_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description,
       i.language_id, CAST(t.user_id IS NOT NULL AS bit) AS isAssigned, t.sortOrder
FROM vItemsCurrent i
JOIN v_Users u ON u.intUserCn = @user_id AND u.mandator_id = i.mandator_id
LEFT JOIN tblItemTutors t ON t.item_id = i.id AND t.user_id = @user_id
WHERE i.deleted IS NULL
  AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType)
  AND (ifnull(@onlyAssigned, 0) = 0 OR t.user_id IS NOT NULL)
ORDER BY CASE WHEN t.user_id IS NULL THEN 1 ELSE 0 END, i.title;
