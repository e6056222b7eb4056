-- sp_GetQualificationsForMailTemplate @notificationId: the qualifications (id, title; not deleted) with a notification
-- that sends the mail template of the notification @notificationId
SELECT DISTINCT o.id, o.title
FROM tblQualificationsMailTemplates n
JOIN tblQualificationsMailTemplates x ON x.mailTemplate_id = n.mailTemplate_id
JOIN tblObjects o ON o.id = x.qualification_id AND o.isTempVersion = 0 AND o.deleted IS NULL
WHERE n.id = @notificationId
  AND o.version = (SELECT MAX(v.version) FROM tblObjects v WHERE v.id = o.id AND v.isTempVersion = 0)
ORDER BY o.title;
