-- sp_GetQualificationNotificationsForMailing @mandatorId, @jobStartedTime: the notifications (ids) of the mandator's
-- qualifications (not deleted) that are due by @jobStartedTime for a user with a period of the qualification and were
-- not sent to him since they became due: a recurring notification on its day and month of the job's year, one given in
-- weeks that many weeks before the end of the user's period; the period runs on the day it is due
SELECT DISTINCT n.id
FROM tblQualificationsMailTemplates n
JOIN tblObjects o ON o.id = n.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL AND o.mandator_id = @mandatorId
JOIN tblUserQualificationPeriods p ON p.qualification_id = n.qualification_id
JOIN v_Users u ON u.intUserCn = p.user_id
WHERE (n.notificationReccuringDate IS NOT NULL OR n.notificationWeeks IS NOT NULL)
  AND CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', @jobStartedTime) || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
           ELSE dateadd('week', -n.notificationWeeks, p.endDate) END <= @jobStartedTime
  AND CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', @jobStartedTime) || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
           ELSE dateadd('week', -n.notificationWeeks, p.endDate) END BETWEEN p.startDate AND p.endDate
  AND NOT EXISTS (SELECT 1 FROM tblUserQualificationNotifications h WHERE h.user_id = u.intUserCn AND h.notification_id = n.id
                  AND h.handled >= CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', @jobStartedTime) || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
                                        ELSE dateadd('week', -n.notificationWeeks, p.endDate) END);
