-- fn_IsAreaBlockedForUser(@user_id, @area_id, @itemType_id): 1 if the user may not open the forum or information exchange area (item of type @itemType_id): the user is no active user, the area is no current item of that type available to learners of the user's mandator, or it is blocked for the user; else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM v_Users u JOIN vItemsCurrent i ON i.id = @area_id AND i.mandator_id = u.mandator_id
        WHERE u.intUserCn = @user_id AND u.blocked = 0 AND i.itemType_id = @itemType_id AND i.deleted IS NULL AND i.isAvailableForLearners = 1)
    AND NOT EXISTS (SELECT 1 FROM tblItemsBlockedUsers b WHERE b.item_id = @area_id AND b.user_id = @user_id) THEN 0 ELSE 1 END
