-- sp_DeleteOldEntriesFromNotificationMailsPhysical: deletes the records of notification mails older than 30 days (the fixed time they are kept)
DELETE FROM tblNotificationMails WHERE created < DATEADD(day, -30, getdate());
