-- sp_GetUserNotificationSettings @user_id: the user's reminder settings (remindAppointment, remindAppointmentBefore,
-- remindForumASAP, remindForumDaily, remindNews, remindDataExchangeASAP, remindDataExchangeDaily) with the business
-- e-mail they go to; no row when there is no such user.
SELECT u.intUserCn AS user_id, u.remindAppointment, u.remindAppointmentBefore, u.remindForumASAP, u.remindForumDaily,
    u.remindNews, u.remindDataExchangeASAP, u.remindDataExchangeDaily, c.email, u.language_id AS Language_ID
FROM tableUsers u
LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn = @user_id AND u.deleted = 0;
