-- sp_UpdateMandator @mandator_id, @description, @host, @current_user_id, @educationProvider, @companyId,
-- @certificatePassword, @logicallyDeletionDate: changes the data of the mandator; return status 0, 1 when there is no
-- such mandator.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tableMandators WHERE id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tableMandators SET
    description = @description,
    host = @host,
    educationProvider = @educationProvider,
    companyId = @companyId,
    certificatePassword = @certificatePassword,
    logicallyDeletionDate = @logicallyDeletionDate,
    modified = getdate(),
    modifiedBy = @current_user_id
WHERE id = @mandator_id;
