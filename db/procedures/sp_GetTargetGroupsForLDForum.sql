-- sp_GetTargetGroupsForLDForum @user_id: the target groups the user is in whose forum he sees on the learner desktop:
-- those that get a forum (an item of type 4 in a module of an education offer they are assigned to); id, title.
SELECT tg.id, tg.title, ifnull(tg.titleForLearners, tg.title) AS titleForLearners
FROM tblUsersTargetGroups utg
JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
WHERE utg.UserCn = @user_id
  AND tg.id IN (SELECT et.targetGroup_id FROM tblEduOfferTargetGroups et
                JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
                JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
                WHERE mi.item_id IN (SELECT id FROM vItemsCurrent WHERE itemType_id = 4 AND deleted IS NULL))
ORDER BY tg.title;
