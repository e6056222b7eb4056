-- sp_GetExternalItemVersion @id, @user_id, @version: the external item row of an item of the user's mandator: its current committed one, or with @version (the item's version) the latest one not above it
SELECT e.id, e.version, e.startDate, e.endDate, e.target, e.organizer, e.courseUnits, e.location, e.externalItemCategory_id
FROM tblExternalItems e
WHERE e.id = @id
  AND (@version IS NULL OR e.version <= @version)
  AND EXISTS (SELECT 1 FROM tblItems i WHERE i.id = e.id AND i.mandator_id = (SELECT mandator_id FROM v_Users WHERE intUserCn = @user_id))
ORDER BY e.version DESC
LIMIT 1;
