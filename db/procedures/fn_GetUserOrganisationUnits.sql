-- fn_GetUserOrganisationUnits(@user_id): the ids of the organisation units the user is assigned to (any position).
SELECT DISTINCT organisationunit_id FROM tblUsersOrganisationUnits WHERE user_id = @user_id
