-- sp_SetUserReminders @intUserCn, @remindAppointment, @remindAppointmentBefore, @remindForumASAP, @remindForumDaily,
-- @remindNews, @remindDataExchangeASAP, @remindDataExchangeDaily: stores the user's reminder settings.
-- Return status 0; 1 when there is no such user (not deleted).
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @intUserCn AND deleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableUsers SET remindAppointment = ifnull(@remindAppointment, 0), remindAppointmentBefore = ifnull(@remindAppointmentBefore, 0),
    remindForumASAP = ifnull(@remindForumASAP, 0), remindForumDaily = ifnull(@remindForumDaily, 0), remindNews = ifnull(@remindNews, 0),
    remindDataExchangeASAP = ifnull(@remindDataExchangeASAP, 0), remindDataExchangeDaily = ifnull(@remindDataExchangeDaily, 0),
    modified = getdate()
WHERE intUserCn = @intUserCn AND @RETURN_VALUE = 0;
