-- sp_GetTargetGroupsForExpiredTests @mandator_id: the mandator's target groups (that want the alert:
-- noTestExpirationAlert 0) with the tests of their education offers' modules whose expiration date has passed: target
-- group id and title, the test (test_id, testTitle), the module and the expiration date.
SELECT tg.id, tg.title, t.id AS test_id, t.title AS testTitle, mi.module_id, mi.expirationDate
FROM tblTargetGroups tg
JOIN tblEduOfferTargetGroups et ON et.targetGroup_id = tg.id
JOIN tblEduOfferModules em ON em.eduOffer_id = et.eduOffer_id AND em.isTempVersion = 0
JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
JOIN vItemsCurrent t ON t.id = mi.item_id AND t.itemType_id = 0 AND t.deleted IS NULL
WHERE tg.mandator_id = @mandator_id AND tg.noTestExpirationAlert = 0
  AND mi.expirationDate IS NOT NULL AND mi.expirationDate < getdate()
GROUP BY tg.id, t.id, mi.module_id
ORDER BY tg.title, t.title;
