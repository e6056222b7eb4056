-- sp_SetConfiguration @configKey, @configValue, @mandator_id: stores the value under the key for the mandator (NULL:
-- globally); a NULL value removes it. Return status 0.
DELETE FROM tblConfiguration WHERE configKey = @configKey AND mandator_id IS @mandator_id;

INSERT INTO tblConfiguration (mandator_id, configKey, configValue)
SELECT @mandator_id, @configKey, @configValue
WHERE @configValue IS NOT NULL;
