-- sp_IsItemBlocked @userId, @itemId, @itemType, @moduleId, @eduOfferId: return status 1 if the user can not open the item
-- now: the user's account is deleted or blocked, the item is deleted, not available for learners or not of the item type
-- @itemType (ItemType; 50 UnknownScorable: any scorable type, 100 All: any), or it is not (any more) in the module /
-- education offer given.
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM v_Users WHERE intUserCn = @userId AND blocked = 0)
              OR NOT EXISTS (SELECT 1 FROM vItemsCurrent i JOIN tblItemTypes t ON t.id = i.itemType_id
                             WHERE i.id = @itemId AND i.deleted IS NULL AND i.isAvailableForLearners = 1
                               AND (@itemType IS NULL OR @itemType = 100 OR i.itemType_id = @itemType OR (@itemType = 50 AND t.isScorable = 1)))
              OR (@moduleId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblModuleItems WHERE module_id = @moduleId AND item_id = @itemId AND isTempVersion = 0))
              OR (@eduOfferId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM tblEduOfferModules WHERE eduOffer_id = @eduOfferId AND module_id = ifnull(@moduleId, @itemId) AND isTempVersion = 0))
            THEN 1 ELSE 0 END AS [@RETURN_VALUE];
