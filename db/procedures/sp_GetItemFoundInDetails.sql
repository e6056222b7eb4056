-- sp_GetItemFoundInDetails @UserId, @LanguageId, @ItemId, @ItemType: where the user finds the item of that type (100
-- All: any; not deleted), for the breadcrumbs: how he has it (AssignedTypeId: 1 education offer of a target group, 2 in
-- a module or offer assigned to him, 4 assigned to him; the closest way first) with the education offer, the module and
-- the curriculum topic area of the offer it was found in; not his: NULL and the catalog topic area holding it.
-- Titles: the item's own (titles for learners), topic areas in the language (else the lowest language there is);
-- IsBlocked: the user is blocked or the item is not available for learners.
SELECT ta.id AS TopicAreaId,
       (SELECT r.text FROM tblResources r WHERE r.id = ifnull(ta.localizedTitleForLearners_id, ta.localizedTitle_id)
        ORDER BY CASE WHEN r.language_id = @LanguageId THEN 0 ELSE 1 END, r.language_id LIMIT 1) AS TopicAreaTitle,
       CAST(f.eduOffer_id AS uniqueidentifier) AS EduOfferId, ifnull(e.titleForLearners, e.title) AS EduOfferTitle,
       CAST(f.module_id AS uniqueidentifier) AS ModuleId, ifnull(m.titleForLearners, m.title) AS ModuleTitle,
       CAST(f.assignedType_id AS int) AS AssignedTypeId,
       CAST(i.isAvailableForLearners = 0 OR ifnull((SELECT u.blocked FROM tableUsers u WHERE u.intUserCn = @UserId), 1) <> 0 AS bit) AS IsBlocked
FROM vItemsCurrent i
LEFT JOIN (SELECT ui.* FROM vUserItems ui WHERE ui.user_id = @UserId AND ui.item_id = @ItemId
           ORDER BY ui.assignedType_id DESC LIMIT 1) f ON 1 = 1
LEFT JOIN vItemsCurrent e ON e.id = f.eduOffer_id
LEFT JOIN vItemsCurrent m ON m.id = f.module_id
LEFT JOIN tblTopicAreas ta ON ta.deleted IS NULL AND ta.id = CASE WHEN f.eduOffer_id IS NOT NULL
        THEN (SELECT te.topicArea_id FROM tblTopicAreaEduOffers te WHERE te.eduOffer_id = f.eduOffer_id LIMIT 1)
        ELSE (SELECT tai.topicArea_id FROM tblTopicAreaItems tai WHERE tai.item_id = @ItemId LIMIT 1) END
WHERE i.id = @ItemId AND i.deleted IS NULL
  AND (@ItemType IS NULL OR @ItemType = 100 OR i.itemType_id = @ItemType);
