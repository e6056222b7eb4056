-- sp_GetContactPersonsForTrainers @mandator_id, @current_user_id: the users who are contact persons of (not deleted) trainers of the mandator (all mandators when none is given), and the current user (who may become one), with the number of trainers each one is contact person of, by name
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, trim(ifnull(u.firstname, '') || ' ' || ifnull(u.lastname, '')) AS fullName,
    CAST((SELECT COUNT(*) FROM tblTrainers tr WHERE tr.contactPersonID = u.intUserCn AND tr.isDeleted = 0 AND (@mandator_id IS NULL OR tr.mandator_id = @mandator_id)) AS int) AS trainerCount
FROM v_Users u
WHERE u.intUserCn = @current_user_id
    OR EXISTS (SELECT 1 FROM tblTrainers tr WHERE tr.contactPersonID = u.intUserCn AND tr.isDeleted = 0 AND (@mandator_id IS NULL OR tr.mandator_id = @mandator_id))
ORDER BY u.lastname, u.firstname;
