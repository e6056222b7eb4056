-- sp_GetItemsForCatalogEntries @catalogEntries, @intUserCn, @theme_id, @mandator_id: the SCOs of themes whose LOM
-- catalog entries are among @catalogEntries ("catalog:entry", separated by ';'): only of the theme @theme_id, of the
-- mandator's themes, of the themes assigned to the user (each when given); CatalogEntry (the entry), Catalog, subTitle
-- (the SCO's title) and the theme (theme_id, title)
SELECT DISTINCT t.id AS theme_id, ifnull(t.titleForLearners, t.title) AS title, s.identifier AS ref_id, s.href,
       c.entry AS CatalogEntry, c.catalog AS Catalog, s.title AS subTitle
FROM tblCatalogEntries c
JOIN tblLOMMetadata m ON m.id = c.metadata_id
JOIN tblThemeStructures s ON s.theme_id = m.theme_id AND s.isTempVersion = 0 AND (s.id = m.themestructure_id OR s.identifier = m.ref_id)
JOIN vItemsCurrent t ON t.id = s.theme_id AND t.deleted IS NULL
WHERE ';' || replace(ifnull(@catalogEntries, ''), ' ', '') || ';' LIKE '%;' || ifnull(c.catalog, '') || ':' || c.entry || ';%'
  AND (@theme_id IS NULL OR t.id = @theme_id)
  AND (@mandator_id IS NULL OR t.mandator_id = @mandator_id)
  AND (@intUserCn IS NULL OR EXISTS (SELECT 1 FROM vUserItemsAssigned a WHERE a.user_id = @intUserCn AND a.item_id = t.id))
ORDER BY t.title, s.identifier, c.entry;
