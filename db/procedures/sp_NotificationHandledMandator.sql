-- sp_NotificationHandledMandator @training_id, @mandator_id, @notificationType_id: marks a notification of an event as sent for one mandator
UPDATE tblTrainingNotifications SET handled = getdate(), notificationAction = 1
WHERE training_id = @training_id AND mandator_id = @mandator_id AND notificationType_id = @notificationType_id;
