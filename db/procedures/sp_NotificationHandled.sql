-- sp_NotificationHandled @training_id, @notificationType_id, @notificationAction, @requiresParticipation: marks a notification of an event as handled for all mandators
UPDATE tblTrainingNotifications SET handled = getdate(), notificationAction = @notificationAction
WHERE training_id = @training_id AND notificationType_id = @notificationType_id;
