-- sp_GetSelectedUsersNoTrainers @user_ids (typeIntList): the users of the list (not deleted) who are no trainers, by name
SELECT u.intUserCn AS user_id, u.descUserCn AS logon, u.firstname, u.lastname, u.mandator_id, c.email
FROM v_Users u LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE u.intUserCn IN (SELECT id FROM @user_ids)
    AND NOT EXISTS (SELECT 1 FROM tblTrainers tr WHERE tr.user_id = u.intUserCn AND tr.isDeleted = 0)
ORDER BY u.lastname, u.firstname;
