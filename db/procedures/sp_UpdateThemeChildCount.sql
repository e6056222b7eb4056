-- sp_UpdateThemeChildCount @theme_id, @trackableHandling: counts the visible children of each element of the theme's
-- course structure and the theme's visible elements (@trackableHandling 1: only trackable ones).
UPDATE tblThemeStructures
SET countVisibleChildren = (SELECT COUNT(*) FROM tblThemeStructures c
                            WHERE c.parent_id = tblThemeStructures.id AND c.visible = 1 AND c.isTempVersion = 0
                              AND (ifnull(@trackableHandling, 0) <> 1 OR c.trackable = 1))
WHERE theme_id = @theme_id AND isTempVersion = 0;

UPDATE tblThemes
SET childCount = (SELECT COUNT(*) FROM tblThemeStructures s
                  WHERE s.theme_id = @theme_id AND s.visible = 1 AND s.isTempVersion = 0
                    AND (ifnull(@trackableHandling, 0) <> 1 OR s.trackable = 1))
WHERE id = @theme_id;

SELECT 0 AS [@RETURN_VALUE];
