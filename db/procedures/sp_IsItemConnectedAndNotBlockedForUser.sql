-- sp_IsItemConnectedAndNotBlockedForUser @UserId, @ItemId: return status 1 if the user (not deleted, not blocked) has
-- the item (vUserItems) and it is not deleted and available for learners, else 0.
SELECT CASE WHEN EXISTS (SELECT 1 FROM vUserItems ui
                         JOIN vItemsCurrent i ON i.id = ui.item_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1
                         JOIN v_Users u ON u.intUserCn = ui.user_id AND u.blocked = 0
                         WHERE ui.user_id = @UserId AND ui.item_id = @ItemId)
            THEN 1 ELSE 0 END AS [@RETURN_VALUE];
