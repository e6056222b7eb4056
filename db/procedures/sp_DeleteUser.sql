-- sp_DeleteUser @user_id, @current_user_id, @trainerTeamsLinkFeatureEnabled: deletes the user logically (the row stays
-- with deleted = 1, blocked) and takes him out of his target groups and organisation roles. Return status 0; 1 when
-- there is no such user that is not deleted yet.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id AND deleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblUsersTargetGroups WHERE UserCn = @user_id AND @RETURN_VALUE = 0;

DELETE FROM tblUsersOrganisationRoles WHERE (user_id = @user_id OR for_user_id = @user_id) AND @RETURN_VALUE = 0;

UPDATE tableUsers SET deleted = 1, blocked = 1, modified = getdate(), modifiedBy = @current_user_id
WHERE intUserCn = @user_id AND @RETURN_VALUE = 0;
