-- sp_AddMailToNotifications @BelongingNotificationId, @MandatorId, @toList typeStringList, @ccList typeStringList, @bccList typeStringList, @from, @subject, @codekey: records a mail sent for a notification (its recipients joined by ';'), kept until the old entries are deleted
INSERT INTO tblNotificationMails (belongingNotification_id, mandator_id, mailTo, mailCC, mailBCC, mailFrom, subject, codekey, created)
SELECT @BelongingNotificationId, @MandatorId,
    (SELECT group_concat(trim(text), ';') FROM @toList WHERE trim(ifnull(text, '')) <> ''),
    (SELECT group_concat(trim(text), ';') FROM @ccList WHERE trim(ifnull(text, '')) <> ''),
    (SELECT group_concat(trim(text), ';') FROM @bccList WHERE trim(ifnull(text, '')) <> ''),
    @from, @subject, @codekey, getdate();
