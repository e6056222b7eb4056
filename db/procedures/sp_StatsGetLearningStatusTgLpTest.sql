-- sp_StatsGetLearningStatusTgLpTest @mandator_id, @user_id_list, @language_id: the learning status per target group, learning path (education offer assigned to it) and test (item type 0 in its modules): the target groups of the mandator whose ids the comma-separated list @user_id_list names (the caller passes target group ids under that name; all when empty), with how many of their users passed, failed, began or have not begun the test; the test type named in the language (the mandator's resource string AdminTool.AdminModuleDesigner.ModuleItemTypes.0, else the type's name)
SELECT tg.id AS targetGroup_id, tg.title AS targetGroupTitle, eo.id AS eduOffer_id, eo.title AS eduOfferTitle, t.id AS test_id, t.title AS testTitle,
    ifnull((SELECT rs.resourceValue FROM tblResourceStrings rs WHERE rs.mandator_id = @mandator_id AND rs.language_id = @language_id
        AND rs.resourceKey = 'AdminTool.AdminModuleDesigner.ModuleItemTypes.0'), (SELECT name FROM tblItemTypes WHERE id = 0)) AS itemTypeName,
    CAST(count(DISTINCT x.user_id) AS int) AS usersCount,
    CAST(count(DISTINCT CASE WHEN h.status = 2 THEN x.user_id END) AS int) AS passedCount,
    CAST(count(DISTINCT CASE WHEN h.status = 3 THEN x.user_id END) AS int) AS failedCount,
    CAST(count(DISTINCT CASE WHEN h.status = 1 THEN x.user_id END) AS int) AS inProgressCount,
    CAST(count(DISTINCT CASE WHEN h.status IS NULL THEN x.user_id END) AS int) AS notStartedCount
FROM tblTargetGroups tg
JOIN vUserEduOfferItems x ON x.targetGroup_id = tg.id
JOIN v_Users u ON u.intUserCn = x.user_id
JOIN vItemsCurrent eo ON eo.id = x.eduOffer_id
JOIN vItemsCurrent t ON t.id = x.item_id AND t.itemType_id = 0 AND t.deleted IS NULL
LEFT JOIN vUserItemLastStatus h ON h.user_id = x.user_id AND h.item_id = t.id
WHERE tg.mandator_id = @mandator_id AND (ifnull(@user_id_list, '') = '' OR ',' || replace(@user_id_list, ' ', '') || ',' LIKE '%,' || tg.id || ',%')
GROUP BY tg.id, tg.title, eo.id, eo.title, t.id, t.title
ORDER BY tg.title, eo.title, t.title;
