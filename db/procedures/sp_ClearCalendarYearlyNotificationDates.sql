-- sp_ClearCalendarYearlyNotificationDates @Id: the item's calendar-yearly certification changed: the dates on which the
-- users were alerted of its expiration are cleared, so that they are alerted anew for the new dates
UPDATE tblStatusUserItemOverride SET overrideAlertSentDate = NULL, overrideFinalAlertSentDate = NULL WHERE item_id = @Id;
