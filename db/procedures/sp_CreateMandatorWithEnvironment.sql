-- sp_CreateMandatorWithEnvironment @name, @description, @host, @current_user_id, @educationProvider, @companyId,
-- @certificatePassword, @logicallyDeletionDate: creates the mandator with the role functions and role rooms of the
-- mandator 'default' and its script and system users; return status 0, or 1 when a mandator of that name exists
-- (or no name is given).
SELECT CASE WHEN ifnull(trim(@name), '') = '' OR EXISTS (SELECT 1 FROM tableMandators WHERE name = @name) THEN 1 ELSE 0 END AS [@RETURN_VALUE];

SELECT lower(newid()) AS [@new_id];

INSERT INTO tableMandators (id, name, description, host, educationProvider, companyId, certificatePassword,
    logicallyDeletionDate, created, createdBy, modified, modifiedBy)
SELECT @new_id, @name, @description, @host, @educationProvider, @companyId, @certificatePassword,
    @logicallyDeletionDate, getdate(), @current_user_id, getdate(), @current_user_id
WHERE @RETURN_VALUE = 0;

INSERT INTO tblRolesFunctions (mandator_id, role_id, function_id)
SELECT @new_id, rf.role_id, rf.function_id
FROM tblRolesFunctions rf JOIN tableMandators d ON d.id = rf.mandator_id
WHERE d.name = 'default' AND @RETURN_VALUE = 0;

INSERT INTO tblRolesRooms (mandator_id, role_id, roomCodekey)
SELECT @new_id, rr.role_id, rr.roomCodekey
FROM tblRolesRooms rr JOIN tableMandators d ON d.id = rr.mandator_id
WHERE d.name = 'default' AND @RETURN_VALUE = 0;

-- its technical users: the script user (imports, jobs) and the system user, as administrators
INSERT INTO tableUsers (descUserCn, mandator_id, securityId, userType, created, createdBy)
SELECT 'script', @new_id, 90, 1, getdate(), @current_user_id WHERE @RETURN_VALUE = 0
UNION ALL
SELECT 'system', @new_id, 90, 2, getdate(), @current_user_id WHERE @RETURN_VALUE = 0;
