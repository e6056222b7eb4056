-- sp_GetItemEduCatalogTargetGroups @item_id: the target groups (targetGroup_id, title) the item is available to in the
-- education catalog.
SELECT e.targetGroup_id, tg.title
FROM tblItemEduCatalogTargetGroups e
LEFT JOIN tblTargetGroups tg ON tg.id = e.targetGroup_id
WHERE e.item_id = @item_id
ORDER BY tg.title;
