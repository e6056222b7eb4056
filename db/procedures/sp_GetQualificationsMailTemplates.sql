-- sp_GetQualificationsMailTemplates @qualificationId, @qualificationEndDate: the notifications of the qualification; notificationDate: the recurring date, else the given weeks before the end of the period
SELECT n.id, n.qualification_id, n.mailTemplate_id, n.notificationType,
       CASE WHEN n.notificationReccuringDate IS NOT NULL THEN n.notificationReccuringDate
            WHEN n.notificationWeeks IS NOT NULL AND @qualificationEndDate IS NOT NULL THEN dateadd('week', -n.notificationWeeks, @qualificationEndDate) END AS notificationDate,
       n.notificationReccuringDate, n.notificationWeeks, n.lastModifiedBy_user_id AS lastModifiedByUserId,
       trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS lastModifiedBy, n.lastModified AS lastModifiedDate
FROM tblQualificationsMailTemplates n
LEFT JOIN v_Users u ON u.intUserCn = n.lastModifiedBy_user_id
WHERE n.qualification_id = @qualificationId
ORDER BY n.lastModified;
