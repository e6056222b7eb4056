-- sp_GetMandatorSettings @mandator_id: the settings (settingKey, settingValue) the mandator sets itself.
SELECT settingKey, settingValue
FROM tblMandatorSettings
WHERE mandator_id = @mandator_id
ORDER BY settingKey;
