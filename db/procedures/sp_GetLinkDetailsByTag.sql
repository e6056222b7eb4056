-- sp_GetLinkDetailsByTag @tag, @mandator_id, @user_id, @multiMandator: what a link to the item (or topic area, type 99)
-- with that tag needs: id, itemType_id, isAccessible (the user is assigned the item, or it is in the education catalog,
-- available to learners and not deleted), isLinkGenerated, isInfoLinkGenerated, isEduCatalogItemAndUnassigned; the
-- items of the mandator (with @multiMandator also training titles and events of others); no row if no item has the tag.
SELECT i.id, i.itemType_id,
       CAST(i.deleted IS NULL AND i.isAvailableForLearners = 1
            AND (EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = i.id AND a.user_id = @user_id)
                 OR i.isAvailableForEduCatalog = 1) AS bit) AS isAccessible,
       i.isLinkGenerated, i.isInfoLinkGenerated,
       CAST(i.isAvailableForEduCatalog = 1
            AND NOT EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = i.id AND a.user_id = @user_id) AS bit) AS isEduCatalogItemAndUnassigned
FROM vItemsCurrent i
WHERE i.tag = @tag AND i.deleted IS NULL
  AND (i.mandator_id = @mandator_id OR (@multiMandator = 1 AND i.itemType_id IN (2, 8)))
UNION ALL
SELECT ta.id, 99, CAST(1 AS bit), ta.isLinkGenerated, CAST(0 AS bit), CAST(0 AS bit)
FROM tblTopicAreas ta
WHERE ta.tag = @tag AND ta.deleted IS NULL AND ta.mandator_id = @mandator_id;
