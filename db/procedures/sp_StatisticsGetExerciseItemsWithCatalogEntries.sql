-- sp_StatisticsGetExerciseItemsWithCatalogEntries @theme_id: the exercise SCOs of the theme's current structure, in
-- its order, each with the catalog entries of its LOM metadata (catalogentry "catalog:entry"; one row per entry, NULL
-- when it has none).
SELECT s.theme_id, s.parent_id, s.identifier AS ref_id, s.title,
       CAST(CASE WHEN s.masteryscore > 0 THEN s.masteryscore END AS int) AS masteryscore,
       CAST(CASE WHEN c.entry IS NOT NULL THEN ifnull(c.catalog, '') || ':' || c.entry END AS nvarchar(2000)) AS catalogentry
FROM tblThemeStructures s
LEFT JOIN tblLOMMetadata m ON m.theme_id = s.theme_id AND (m.themestructure_id = s.id OR m.ref_id = s.identifier)
LEFT JOIN tblCatalogEntries c ON c.metadata_id = m.id
WHERE s.theme_id = @theme_id AND s.isTempVersion = 0 AND s.isExercise = 1
  AND (m.id IS NULL OR c.metadata_id IS NOT NULL
       OR NOT EXISTS (SELECT 1 FROM tblLOMMetadata m2 JOIN tblCatalogEntries c2 ON c2.metadata_id = m2.id
                      WHERE m2.theme_id = s.theme_id AND (m2.themestructure_id = s.id OR m2.ref_id = s.identifier)))
GROUP BY s.id, c.catalog, c.entry
ORDER BY s.sortOrder, c.catalog, c.entry;
