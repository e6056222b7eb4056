-- sp_GetTargetGroupsForDataExchange @user_id: the target groups the user is in that get a data exchange area (an item
-- of type 5 in a module of an education offer they are assigned to): those he may exchange data with (id, title).
SELECT tg.id, tg.title, ifnull(tg.titleForLearners, tg.title) AS titleForLearners
FROM tblTargetGroups tg
JOIN tblUsersTargetGroups utg ON utg.targetGroup_id = tg.id AND utg.UserCn = @user_id
WHERE EXISTS (SELECT 1 FROM tblEduOfferTargetGroups et
              JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
              JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
              JOIN vItemsCurrent i ON i.id = mi.item_id AND i.deleted IS NULL
              WHERE et.targetGroup_id = tg.id AND i.itemType_id = 5)
ORDER BY tg.title;
