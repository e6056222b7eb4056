-- sp_GetLOMMetaData @LGTitel, @KSGUID, @LOMTag, @LanguageID, @ManifesttagId: the value (Data) and id (LOMID) of the LOM
-- element named @LOMTag in the metadata of the theme @KSGUID (without it: the theme whose title is @LGTitel) filed
-- under the manifest tag, in the language @LanguageID if there is one, else the first.
SELECT m.data AS Data, m.id AS LOMID
FROM tblLOMMetadata m
JOIN tblLOMs l ON l.id = m.lom_id AND l.name = @LOMTag
WHERE m.theme_id = ifnull(@KSGUID, (SELECT i.id FROM vItemsCurrent i WHERE i.itemType_id = 1 AND i.title = @LGTitel AND i.deleted IS NULL LIMIT 1))
  AND (@ManifesttagId IS NULL OR m.manifesttag_id = @ManifesttagId)
ORDER BY CASE WHEN m.language_id = @LanguageID THEN 0 WHEN m.language_id IS NULL THEN 1 ELSE 2 END, m.language_id
LIMIT 1;
