-- sp_UpdateSelfRegisteredUser @id, @user_id, @status, @statusReason, @statusModifiedBy: sets the status of the
-- self-registered user (ActivationStatus) and, when given, the user created for him. Result: his id and link.
UPDATE tblSelfRegisteredUsers
SET status = @status, statusReason = @statusReason, statusModifiedBy = @statusModifiedBy, statusModified = getdate(),
    user_id = ifnull(@user_id, user_id)
WHERE id = @id;

SELECT id, selfRegistrationLink_id, status, user_id FROM tblSelfRegisteredUsers WHERE id = @id;
