-- sp_DeleteSelfRegistrationLink @selfRegistrationLink_id, @user_id: marks the self-registration link as deleted.
UPDATE tblSelfRegistrationLinks SET deleted = 1, isActive = 0, isGlobal = 0, modified = getdate(), modifiedBy = @user_id
WHERE id = @selfRegistrationLink_id;

SELECT 0 AS [@RETURN_VALUE];
