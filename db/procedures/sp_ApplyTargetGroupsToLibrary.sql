-- sp_ApplyTargetGroupsToLibrary @library_id, @vchTarGrpsAdd: the library entry gets the target groups of the
-- comma-separated id list @vchTarGrpsAdd (those of its mandator) and no others; an empty list takes them all away.
DELETE FROM tblLibraryTargetGroups
WHERE library_id = @library_id
  AND ',' || replace(ifnull(@vchTarGrpsAdd, ''), ' ', '') || ',' NOT LIKE '%,' || targetGroup_id || ',%';

INSERT INTO tblLibraryTargetGroups (library_id, targetGroup_id)
SELECT lower(@library_id), tg.id
FROM tblTargetGroups tg
WHERE tg.mandator_id = (SELECT mandator_id FROM tblItems WHERE id = @library_id ORDER BY version DESC LIMIT 1)
  AND ',' || replace(ifnull(@vchTarGrpsAdd, ''), ' ', '') || ',' LIKE '%,' || tg.id || ',%'
  AND NOT EXISTS (SELECT 1 FROM tblLibraryTargetGroups x WHERE x.library_id = @library_id AND x.targetGroup_id = tg.id);

SELECT 0 AS [@RETURN_VALUE];
