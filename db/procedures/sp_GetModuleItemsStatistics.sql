-- sp_GetModuleItemsStatistics @module_id, @globalSearchPattern1, @globalSearchPattern2, @status, @itemTypes typeIntList, @certificateFilter: the items of the module in their order (title matching the patterns, of the item types given) over the users who get the module through their target groups' education offers: item_id, title, itemType_id, how many users, how many untouched, in progress, passed, failed (latest status), how many hold its certificate, whether it has one; only the items some user is in the state @status (-1 all, 0 untouched, 1, 2, 3) of; @certificateFilter: 1 items some user holds the certificate of, 2 items with a certificate some user lacks, 3 items without certificate, 4 the items of 2 or 3
SELECT * FROM (
    SELECT i.id AS item_id, i.title, i.itemType_id, mi.sortOrder, CAST(i.certificate_id IS NOT NULL AS bit) AS hasCertificateTemplate,
        CAST(count(DISTINCT x.user_id) AS int) AS usersCount,
        CAST(count(DISTINCT CASE WHEN h.status IS NULL THEN x.user_id END) AS int) AS untouchedCount,
        CAST(count(DISTINCT CASE WHEN h.status = 1 THEN x.user_id END) AS int) AS inProgressCount,
        CAST(count(DISTINCT CASE WHEN h.status = 2 THEN x.user_id END) AS int) AS passedCount,
        CAST(count(DISTINCT CASE WHEN h.status = 3 THEN x.user_id END) AS int) AS failedCount,
        CAST(count(DISTINCT CASE WHEN ce.user_id IS NOT NULL THEN x.user_id END) AS int) AS certificatesCount
    FROM tblModuleItems mi
    JOIN vItemsCurrent i ON i.id = mi.item_id AND i.deleted IS NULL
    LEFT JOIN (SELECT DISTINCT user_id, module_id FROM vUserEduOfferItems) x ON x.module_id = mi.module_id
    LEFT JOIN vUserItemLastStatus h ON h.user_id = x.user_id AND h.item_id = i.id
    LEFT JOIN tblUserItemCertificate ce ON ce.user_id = x.user_id AND ce.item_id = i.id
    WHERE mi.module_id = @module_id AND mi.isTempVersion = 0
      AND (@globalSearchPattern1 IS NULL OR i.title LIKE @globalSearchPattern1) AND (@globalSearchPattern2 IS NULL OR i.title LIKE @globalSearchPattern2)
      AND (NOT EXISTS (SELECT 1 FROM @itemTypes) OR i.itemType_id IN (SELECT id FROM @itemTypes))
    GROUP BY i.id, i.title, i.itemType_id, mi.sortOrder, i.certificate_id
) s
WHERE (ifnull(@status, -1) = -1 OR (@status = 0 AND untouchedCount > 0) OR (@status = 1 AND inProgressCount > 0) OR (@status = 2 AND passedCount > 0) OR (@status = 3 AND failedCount > 0))
  AND (@certificateFilter IS NULL OR (@certificateFilter = 1 AND certificatesCount > 0) OR (@certificateFilter IN (2, 4) AND hasCertificateTemplate = 1 AND certificatesCount < usersCount)
       OR (@certificateFilter IN (3, 4) AND hasCertificateTemplate = 0))
ORDER BY sortOrder;
