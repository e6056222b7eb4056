-- sp_NotificationHandled @training_id, @notificationType_id, @notificationAction, @requiresParticipation: marks a notification of an event as handled for all mandators;
-- with @requiresParticipation a feedback notification (6 to 9, 16, 17) only once a user took part in the event (until then it stays due)
UPDATE tblTrainingNotifications SET handled = getdate(), notificationAction = @notificationAction
WHERE training_id = @training_id AND notificationType_id = @notificationType_id
  AND (ifnull(@requiresParticipation, 0) = 0 OR notificationType_id NOT IN (6, 7, 8, 9, 16, 17)
       OR EXISTS (SELECT 1 FROM vUserTrainingLastStatus p WHERE p.training_id = @training_id AND p.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')));
