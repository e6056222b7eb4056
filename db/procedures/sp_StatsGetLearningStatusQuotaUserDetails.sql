-- sp_StatsGetLearningStatusQuotaUserDetails @user_id, @eduOffer_id, @filterValue, @itemTypes, @eduOfferType, @cursorPos, @recordsPerPage, @recordsInDatabase (in/out): a page (from row @cursorPos, 1-based; all when @recordsPerPage is NULL) of the courses the user gets through the education offers of his target groups (the one given; @eduOfferType 1 the mandatory offers, 2 the others), of the item type @itemTypes when given, title containing @filterValue: eduOffer_id, eduOfferTitle, module_id, item_id, title, itemType_id, his latest status (0 none), its date and score; @recordsInDatabase: how many
DROP TABLE IF EXISTS temp.quotaUser;
CREATE TEMP TABLE quotaUser AS
SELECT DISTINCT s.eduOffer_id, eo.title AS eduOfferTitle, s.module_id, s.item_id, i.title, i.itemType_id, ifnull(s.status, 0) AS status, s.statusDate, s.score
FROM vUserEduOfferItemStatus s
JOIN vItemsCurrent eo ON eo.id = s.eduOffer_id
JOIN tblEduOffers e ON e.id = eo.id AND e.isTempVersion = 0 AND e.version = eo.version
JOIN vItemsCurrent i ON i.id = s.item_id AND i.deleted IS NULL
WHERE s.user_id = @user_id AND (@eduOffer_id IS NULL OR s.eduOffer_id = @eduOffer_id) AND (@itemTypes IS NULL OR i.itemType_id = @itemTypes)
  AND (@filterValue IS NULL OR i.title LIKE '%' || @filterValue || '%')
  AND (ifnull(@eduOfferType, 0) = 0 OR (@eduOfferType = 1 AND e.isMandatory = 1) OR (@eduOfferType = 2 AND e.isMandatory = 0));
SELECT count(*) AS [@recordsInDatabase] FROM quotaUser;
SELECT CAST(eduOffer_id AS uniqueidentifier) AS eduOffer_id, eduOfferTitle, CAST(module_id AS uniqueidentifier) AS module_id, CAST(item_id AS uniqueidentifier) AS item_id,
    title, itemType_id, status, CAST(statusDate AS datetime) AS statusDate, CAST(score AS decimal(5, 2)) AS score FROM quotaUser ORDER BY eduOfferTitle, title LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
