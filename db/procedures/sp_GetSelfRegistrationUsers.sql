-- sp_GetSelfRegistrationUsers @mandator_id, @selfRegistrationLink_id, @onlySelectedUsers: the users of the mandator with
-- whether they are notified of registrations through the link (isSelected); with @onlySelectedUsers = 1 only those.
SELECT u.intUserCn AS user_id, u.descUserCn, u.firstname, u.lastname,
    CAST(CASE WHEN lu.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS isSelected
FROM v_Users u
LEFT JOIN tblSelfRegistrationLinksUsers lu ON lu.user_id = u.intUserCn AND lu.selfRegistrationLink_id = @selfRegistrationLink_id
WHERE u.mandator_id = @mandator_id
  AND (ifnull(@onlySelectedUsers, 0) = 0 OR lu.user_id IS NOT NULL)
ORDER BY u.lastname, u.firstname;
