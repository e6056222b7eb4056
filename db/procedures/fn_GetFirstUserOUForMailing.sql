-- fn_GetFirstUserOUForMailing(@user_id): the organisation unit whose mail settings the mails of the user use: the first he
-- is manager or delegate of, else the first he is employee of; NULL without one.
SELECT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @user_id
ORDER BY CASE WHEN position > 0 THEN 0 ELSE 1 END, organisationunit_id LIMIT 1
