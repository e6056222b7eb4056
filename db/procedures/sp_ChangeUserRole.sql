-- sp_ChangeUserRole @intUserId, @intRoleID: gives the user the role (one of tblRoles).
UPDATE tableUsers SET securityId = @intRoleID, modified = getdate()
WHERE intUserCn = @intUserId AND EXISTS (SELECT 1 FROM tblRoles WHERE id = @intRoleID);
