-- sp_UserQualificationNotificationHandled @userId, @notificationId: the user got the qualification notification now
INSERT OR REPLACE INTO tblUserQualificationNotifications (user_id, notification_id, handled) VALUES (@userId, @notificationId, getdate());
