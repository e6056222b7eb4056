-- sp_GetQualificationNotificationUsersToNotify @mandatorId, @qualificationNotificationsId, @includedUserStatuses
-- typeIntList, @excludeLockedUsers, @managersOfHigherOu: the mandator's users for whom the qualification notification is
-- due now and was not sent since (as sp_GetQualificationNotificationsForMailing), with their period; only users whose
-- status (userStatus) is listed (all when the list is empty), not blocked ones with @excludeLockedUsers; with
-- @managersOfHigherOu given, managerIds lists the managers of the user's organisation units (1: also of the units above)
SELECT u.intUserCn AS user_id, u.descUserCn AS login, u.firstname, u.lastname, u.language_id, u.userStatus,
       n.id AS notification_id, n.mailTemplate_id, o.id AS qualification_id, o.title AS qualificationTitle,
       p.id AS qualificationPeriod_id, p.startDate, p.endDate,
       CAST(CASE WHEN @managersOfHigherOu IS NOT NULL THEN (
            SELECT group_concat(DISTINCT m.user_id) FROM tblUsersOrganisationUnits m
            WHERE m.position = 1 AND m.user_id <> u.intUserCn AND m.organisationunit_id IN (
                WITH RECURSIVE above(id, parent_id) AS (
                    SELECT ou.id, ou.parent_id FROM tblOrganisationUnits ou JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = ou.id
                    WHERE uo.user_id = u.intUserCn AND uo.position = 0
                    UNION SELECT ou.id, ou.parent_id FROM tblOrganisationUnits ou JOIN above a ON ou.id = a.parent_id WHERE @managersOfHigherOu = 1)
                SELECT id FROM above)) END AS nvarchar(4000)) AS managerIds
FROM tblQualificationsMailTemplates n
JOIN tblObjects o ON o.id = n.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL AND o.mandator_id = @mandatorId
     AND o.version = (SELECT MAX(v.version) FROM tblObjects v WHERE v.id = o.id AND v.isTempVersion = 0)
JOIN tblUserQualificationPeriods p ON p.qualification_id = n.qualification_id
JOIN v_Users u ON u.intUserCn = p.user_id AND u.mandator_id = @mandatorId
WHERE n.id = @qualificationNotificationsId
  AND (n.notificationReccuringDate IS NOT NULL OR n.notificationWeeks IS NOT NULL)
  AND CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', 'now', 'localtime') || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
           ELSE dateadd('week', -n.notificationWeeks, p.endDate) END <= getdate()
  AND CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', 'now', 'localtime') || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
           ELSE dateadd('week', -n.notificationWeeks, p.endDate) END BETWEEN p.startDate AND p.endDate
  AND NOT EXISTS (SELECT 1 FROM tblUserQualificationNotifications h WHERE h.user_id = u.intUserCn AND h.notification_id = n.id
                  AND h.handled >= CASE WHEN n.notificationReccuringDate IS NOT NULL THEN strftime('%Y', 'now', 'localtime') || strftime('-%m-%d 00:00:00.000', n.notificationReccuringDate)
                                        ELSE dateadd('week', -n.notificationWeeks, p.endDate) END)
  AND (NOT EXISTS (SELECT 1 FROM @includedUserStatuses) OR u.userStatus IN (SELECT id FROM @includedUserStatuses))
  AND (ifnull(@excludeLockedUsers, 0) = 0 OR u.blocked = 0)
ORDER BY u.lastname, u.firstname;
