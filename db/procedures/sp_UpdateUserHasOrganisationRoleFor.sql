-- sp_UpdateUserHasOrganisationRoleFor @user_id, @hasRole, @organisationRole_id, @for_user_id: makes the user hold the
-- organisation role for the user @for_user_id (@hasRole = 1, once) or ends it. Return status 0; 1 when a user or the
-- role does not exist.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @user_id)
             AND EXISTS (SELECT 1 FROM tableUsers WHERE intUserCn = @for_user_id)
             AND EXISTS (SELECT 1 FROM tblOrganisationRoles WHERE id = @organisationRole_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

DELETE FROM tblUsersOrganisationRoles
WHERE user_id = @user_id AND organisationRole_id = @organisationRole_id AND for_user_id = @for_user_id AND @hasRole = 0;

INSERT INTO tblUsersOrganisationRoles (user_id, organisationRole_id, for_user_id)
SELECT @user_id, @organisationRole_id, @for_user_id
WHERE @hasRole = 1 AND @RETURN_VALUE = 0
  AND NOT EXISTS (SELECT 1 FROM tblUsersOrganisationRoles
                  WHERE user_id = @user_id AND organisationRole_id = @organisationRole_id AND for_user_id = @for_user_id);
