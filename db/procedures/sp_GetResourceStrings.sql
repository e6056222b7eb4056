-- sp_GetResourceStrings @mandator_id: the resource strings of the mandator (language_id, resourceKey, resourceValue).
SELECT language_id, resourceKey, resourceValue
FROM tblResourceStrings
WHERE mandator_id = @mandator_id
ORDER BY language_id, resourceKey;
