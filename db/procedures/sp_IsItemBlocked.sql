-- sp_IsItemBlocked @userId, @itemId, @itemType, @moduleId, @eduOfferId: return status 1 if the user can not open the item
-- now: it is deleted or not available for learners, or it is not (any more) in the module / education offer given.
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM vItemsCurrent WHERE id = @itemId AND deleted IS NULL AND isAvailableForLearners = 1)
              OR (@moduleId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblModuleItems WHERE module_id = @moduleId AND item_id = @itemId AND isTempVersion = 0))
              OR (@eduOfferId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblEduOfferModules WHERE eduOffer_id = @eduOfferId AND module_id = ifnull(@moduleId, @itemId) AND isTempVersion = 0))
            THEN 1 ELSE 0 END AS [@RETURN_VALUE];
