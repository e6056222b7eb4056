-- sp_GetLink @id, @version, @user_id, @ignoreItemRightCheck: the link (its current row, with @version the latest one not above it), then its item row in the given version (else the current one); without @ignoreItemRightCheck only an item of the user's mandator that is not deleted
SELECT l.id, l.mandator_id, l.category_id, l.url, l.version
FROM tblLinks l
JOIN vItemsCurrent i ON i.id = l.id
WHERE l.id = @id
  AND l.version = (SELECT MAX(x.version) FROM tblLinks x WHERE x.id = l.id AND (@version IS NULL OR x.version <= @version))
  AND (@ignoreItemRightCheck = 1 OR (i.deleted IS NULL AND i.mandator_id = (SELECT mandator_id FROM v_Users WHERE intUserCn = @user_id)));
SELECT i.* FROM tblItems i
WHERE i.id = @id
  AND ((@version IS NULL AND i.isTempVersion = 0 AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
