-- sp_GetConfiguration @configKey, @mandator_id: the value stored under the key for the mandator (NULL: the global one).
SELECT configValue
FROM tblConfiguration
WHERE configKey = @configKey AND mandator_id IS @mandator_id;
