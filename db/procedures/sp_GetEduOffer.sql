-- sp_GetEduOffer @eduOffer_id, @current_user_id: the current education offer with its item columns (title, tag, ...)
-- and whether it is assigned to the user.
SELECT e.id, e.mandator_id, e.version, e.sortOrder, e.isMandatory, e.weight, i.title,
       ifnull(i.titleForLearners, i.title) AS titleForLearners, i.tag, i.description, i.itemType_id,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = e.id AND a.user_id = @current_user_id) AS bit) AS isAssignedToUser
FROM tblEduOffers e
JOIN vItemsCurrent i ON i.id = e.id
WHERE e.id = @eduOffer_id AND e.isTempVersion = 0
  AND e.version = (SELECT MAX(x.version) FROM tblEduOffers x WHERE x.id = e.id AND x.isTempVersion = 0);
