-- sp_SaveQualificationMailTemplates @userId, @qualificationsMailTemplateForInsert, @qualificationsMailTemplateForUpdate (typeQualificationMailTemplate), @qualificationsMailTemplateForDelete (typeGuidList): adds, changes and removes notifications of qualifications
DELETE FROM tblQualificationsMailTemplates WHERE id IN (SELECT id FROM @qualificationsMailTemplateForDelete);
UPDATE tblQualificationsMailTemplates
SET mailTemplate_id = (SELECT u.mailTemplate_id FROM @qualificationsMailTemplateForUpdate u WHERE u.id = tblQualificationsMailTemplates.id),
    notificationType = (SELECT u.notificationType FROM @qualificationsMailTemplateForUpdate u WHERE u.id = tblQualificationsMailTemplates.id),
    notificationReccuringDate = (SELECT u.notificationReccuringDate FROM @qualificationsMailTemplateForUpdate u WHERE u.id = tblQualificationsMailTemplates.id),
    notificationWeeks = (SELECT u.notificationWeeks FROM @qualificationsMailTemplateForUpdate u WHERE u.id = tblQualificationsMailTemplates.id),
    lastModified = getdate(), lastModifiedBy_user_id = @userId
WHERE id IN (SELECT id FROM @qualificationsMailTemplateForUpdate);
INSERT INTO tblQualificationsMailTemplates (id, qualification_id, mailTemplate_id, notificationType, notificationReccuringDate, notificationWeeks, lastModified, lastModifiedBy_user_id)
SELECT ifnull(nullif(i.id, '00000000-0000-0000-0000-000000000000'), newid()), i.qualification_id, i.mailTemplate_id, ifnull(i.notificationType, 0), i.notificationReccuringDate, i.notificationWeeks, getdate(), @userId
FROM @qualificationsMailTemplateForInsert i;
