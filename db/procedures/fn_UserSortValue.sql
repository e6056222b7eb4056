-- fn_UserSortValue(@sortOrder, @user_id): the value lists of users sort a user by for the BOUser.SortSpec @sortOrder
-- (0/1 last name, 2/3 first name, 4/5 login, 6/7 mandator, 8/9 business e-mail, 16/17 division, 18/19 office; even:
-- ascending, odd: descending); NULL for the sort orders of a list's own columns
SELECT CASE ifnull(@sortOrder, 0) / 2 WHEN 0 THEN su.lastname WHEN 1 THEN su.firstname WHEN 2 THEN su.descUserCn WHEN 3 THEN sm.name
    WHEN 4 THEN sc.email WHEN 8 THEN su.division WHEN 9 THEN su.office END
FROM tableUsers su JOIN tableMandators sm ON sm.id = su.mandator_id
LEFT JOIN tblUsersContacts sc ON sc.user_id = su.intUserCn AND sc.contactType_id = 1
WHERE su.intUserCn = @user_id
