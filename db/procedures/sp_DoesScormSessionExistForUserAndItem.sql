-- sp_DoesScormSessionExistForUserAndItem @userId, @itemId, @doesScormSessionExist OUTPUT: the titles of the themes of
-- the item (the theme itself, the themes of a module, of the modules of an education offer) in which the user has theme
-- sessions; @doesScormSessionExist: whether there is any
DROP TABLE IF EXISTS temp.scormSessionThemes;
CREATE TEMP TABLE scormSessionThemes AS
SELECT DISTINCT t.id, t.title
FROM vItemsCurrent t
WHERE t.itemType_id = 1
  AND (t.id = @itemId
       OR t.id IN (SELECT mi.item_id FROM tblModuleItems mi WHERE mi.module_id = @itemId AND mi.isTempVersion = 0)
       OR t.id IN (SELECT mi.item_id FROM tblEduOfferModules em JOIN tblModuleItems mi ON mi.module_id = em.module_id AND mi.isTempVersion = 0
                   WHERE em.eduOffer_id = @itemId AND em.isTempVersion = 0))
  AND EXISTS (SELECT 1 FROM tblThemeSessions s WHERE s.theme_id = t.id AND s.user_id = @userId);
SELECT CAST(EXISTS (SELECT 1 FROM scormSessionThemes) AS bit) AS [@doesScormSessionExist];
SELECT title FROM scormSessionThemes ORDER BY title;
