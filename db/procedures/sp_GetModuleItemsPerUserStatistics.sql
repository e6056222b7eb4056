-- sp_GetModuleItemsPerUserStatistics @module_id, @user_id, @globalSearchPattern1, @globalSearchPattern2, @status, @recordsPerPage, @cursorPos, @recordsInDatabase (in/out), @itemTypes typeIntList, @certificateFilter: a page (from row @cursorPos, 1-based) of the items of the module in their order (title matching the patterns, of the item types given) with the user's latest status in each (0 untouched), its date and score and whether he holds the item's certificate; @status -1 all, else only the items he is in that state in; @certificateFilter 1 received, 2 not received, 3 the item has none, 4 not received or none; @recordsInDatabase: how many
DROP TABLE IF EXISTS temp.moduleUserItems;
CREATE TEMP TABLE moduleUserItems AS
SELECT i.id AS item_id, i.title, i.itemType_id, mi.sortOrder, ifnull(h.status, 0) AS status, h.startDate AS statusDate, h.score,
    CAST(EXISTS (SELECT 1 FROM tblUserItemCertificate ce WHERE ce.user_id = @user_id AND ce.item_id = i.id) AS bit) AS hasCertificate, CAST(i.certificate_id IS NOT NULL AS bit) AS hasCertificateTemplate
FROM tblModuleItems mi
JOIN vItemsCurrent i ON i.id = mi.item_id AND i.deleted IS NULL
LEFT JOIN vUserItemLastStatus h ON h.user_id = @user_id AND h.item_id = i.id
WHERE mi.module_id = @module_id AND mi.isTempVersion = 0
  AND (@globalSearchPattern1 IS NULL OR i.title LIKE @globalSearchPattern1) AND (@globalSearchPattern2 IS NULL OR i.title LIKE @globalSearchPattern2)
  AND (NOT EXISTS (SELECT 1 FROM @itemTypes) OR i.itemType_id IN (SELECT id FROM @itemTypes));
DELETE FROM moduleUserItems WHERE NOT (ifnull(@status, -1) = -1 OR status = @status)
    OR NOT (@certificateFilter IS NULL OR (@certificateFilter = 1 AND hasCertificate = 1) OR (@certificateFilter = 2 AND hasCertificateTemplate = 1 AND hasCertificate = 0)
        OR (@certificateFilter = 3 AND hasCertificateTemplate = 0) OR (@certificateFilter = 4 AND hasCertificate = 0));
SELECT count(*) AS [@recordsInDatabase] FROM moduleUserItems;
SELECT CAST(item_id AS uniqueidentifier) AS item_id, title, itemType_id, status, CAST(statusDate AS datetime) AS statusDate, CAST(score AS decimal(5, 2)) AS score,
    CAST(hasCertificate AS bit) AS hasCertificate, CAST(hasCertificateTemplate AS bit) AS hasCertificateTemplate FROM moduleUserItems
ORDER BY sortOrder LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
