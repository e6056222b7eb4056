-- sp_GetEduOfferModules @mandator_id, @eduOffer_id, @current_user_id, @filter, @includeNotApplied, @onlyPublished: the
-- modules of the education offer (Applied = 1), with @includeNotApplied also the mandator's other modules
-- (Applied = 0), whose title matches @filter; SeminarGuid = the module id, in the order of the offer, and whether each
-- is assigned to the current user.
SELECT m.id AS SeminarGuid, m.id AS module_id, m.title, ifnull(m.titleForLearners, m.title) AS titleForLearners, m.tag,
       CAST(CASE WHEN em.module_id IS NULL THEN 0 ELSE 1 END AS int) AS Applied, em.sortOrder, em.isPrecondition,
       em.dependsOnPreconditions,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments ua WHERE ua.item_id = m.id AND ua.user_id = @current_user_id) AS bit) AS isAssignedToUser
FROM vItemsCurrent m
LEFT JOIN tblEduOfferModules em ON em.module_id = m.id AND em.eduOffer_id = @eduOffer_id AND em.isTempVersion = 0
WHERE m.itemType_id = 1001 AND m.deleted IS NULL
  AND (em.module_id IS NOT NULL OR (@includeNotApplied = 1 AND m.mandator_id = @mandator_id))
  AND (@filter IS NULL OR m.title LIKE @filter)
  AND (ifnull(@onlyPublished, 0) = 0 OR m.isAvailableForLearners = 1)
ORDER BY CASE WHEN em.module_id IS NULL THEN 1 ELSE 0 END, em.sortOrder, m.title;
