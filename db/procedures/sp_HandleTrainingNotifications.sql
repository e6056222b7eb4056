-- sp_HandleTrainingNotifications @mandator_id, @workflowType, @seatsWeeks, @participantsListDays, @autoReleaseWarningWeeks, @bookedParticipantsWeeks, @trainerInfoWeeks, @feedbackReminder, @preconditionsNotMetFirstWeeks, @preconditionsNotMetLastWeeks, @requieresParticipation, @eventFeedbackStartDate: the notifications of the mandator's events that are due and not handled yet (NotificationType: 0 seats to the host and 1 open seats seatsWeeks, 2 auto-release warning autoReleaseWarningWeeks, 3 auto-release and 13 auto-invitation at the event's weeks, 4/5 participants' status and 12 participants list participantsListDays, 6 feedback reminder feedbackReminder days after the end, 10/11 preconditions not met, 14 reminder emailReminderHours before the start); the event feedback notifications (16, 17) only of events ending on or after @eventFeedbackStartDate; with @requieresParticipation the feedback notifications (6 to 9, 16, 17) only of events a user took part in
SELECT n.training_id, n.mandator_id, n.notificationType_id, i.title, i.titleForLearners, t.startDate, t.endDate, t.organizer_id,
    s.seatCount, s.bookedUserCount, s.waitingCount
FROM tblTrainingNotifications n JOIN tblTrainings t ON t.id = n.training_id JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
JOIN vTrainingSeats s ON s.training_id = t.id LEFT JOIN vItemsCurrent i ON i.id = t.id
WHERE n.mandator_id = @mandator_id AND tt.workflow = @workflowType AND n.handled IS NULL AND t.isCancelled = 0
    AND getdate() >= CASE n.notificationType_id
        WHEN 0 THEN datetime(t.startDate, '-' || (7 * ifnull(@seatsWeeks, 0)) || ' days')
        WHEN 1 THEN datetime(t.startDate, '-' || (7 * ifnull(@bookedParticipantsWeeks, 0)) || ' days')
        WHEN 2 THEN datetime(t.startDate, '-' || (7 * (ifnull(t.autoReleaseWeeks, 0) + ifnull(@autoReleaseWarningWeeks, 0))) || ' days')
        WHEN 3 THEN datetime(t.startDate, '-' || (7 * ifnull(t.autoReleaseWeeks, 0)) || ' days')
        WHEN 4 THEN datetime(t.startDate, '-' || ifnull(@participantsListDays, 0) || ' days')
        WHEN 5 THEN datetime(t.startDate, '-' || (7 * ifnull(@trainerInfoWeeks, 0)) || ' days')
        WHEN 6 THEN datetime(ifnull(t.endDate, t.startDate), '+' || ifnull(@feedbackReminder, 0) || ' days')
        WHEN 10 THEN datetime(t.startDate, '-' || (7 * ifnull(@preconditionsNotMetFirstWeeks, 0)) || ' days')
        WHEN 11 THEN datetime(t.startDate, '-' || (7 * ifnull(@preconditionsNotMetLastWeeks, 0)) || ' days')
        WHEN 12 THEN datetime(t.startDate, '-' || ifnull(@participantsListDays, 0) || ' days')
        WHEN 13 THEN datetime(t.startDate, '-' || (7 * ifnull(t.autoInvitationWeeks, 0)) || ' days')
        WHEN 14 THEN datetime(t.startDate, '-' || ifnull(t.emailReminderHours, 0) || ' hours')
        ELSE datetime(ifnull(t.endDate, t.startDate)) END
    AND (@eventFeedbackStartDate IS NULL OR n.notificationType_id NOT IN (16, 17) OR ifnull(t.endDate, t.startDate) >= @eventFeedbackStartDate)
    AND (ifnull(@requieresParticipation, 0) = 0 OR n.notificationType_id NOT IN (6, 7, 8, 9, 16, 17)
        OR EXISTS (SELECT 1 FROM vUserTrainingLastStatus p WHERE p.training_id = t.id AND p.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')))
ORDER BY t.startDate, n.notificationType_id;
