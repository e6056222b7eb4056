-- sp_CreateArchivedUsers @user_ids typeIntList: gives each user without one an archived user (a deleted, anonymous user of the same mandator) that holds his pre-deleted statuses
INSERT INTO tableUsers (descUserCn, mandator_id, securityId, deleted, created)
SELECT 'archived.' || u.intUserCn, u.mandator_id, u.securityId, 1, getdate()
FROM tableUsers u JOIN @user_ids x ON x.id = u.intUserCn
WHERE NOT EXISTS (SELECT 1 FROM tblArchivedUsers a WHERE a.user_id = u.intUserCn);
INSERT INTO tblArchivedUsers (user_id, archivedUser_id)
SELECT u.intUserCn, max(au.intUserCn)
FROM tableUsers u JOIN @user_ids x ON x.id = u.intUserCn
JOIN tableUsers au ON au.descUserCn = 'archived.' || u.intUserCn AND au.mandator_id = u.mandator_id AND au.deleted = 1
WHERE NOT EXISTS (SELECT 1 FROM tblArchivedUsers a WHERE a.user_id = u.intUserCn)
GROUP BY u.intUserCn;
