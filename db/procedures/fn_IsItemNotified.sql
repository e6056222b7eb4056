-- fn_IsItemNotified(@item_id, @notificationTypes): 1 when a notification of the item of one of the types (typeIntList of
-- UserNotificationType; any type when the list is empty) was sent to a user (tblUserItemNotifications), else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblUserItemNotifications nn WHERE nn.item_id = @item_id
    AND (NOT EXISTS (SELECT 1 FROM @notificationTypes) OR nn.notificationType IN (SELECT id FROM @notificationTypes))) THEN 1 ELSE 0 END
