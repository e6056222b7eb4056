-- sp_ApplySeminarsToEduOffer @eduOffer_id, @seminar_ids (typeGuidSortedList: module, sort order): the education offer
-- holds exactly these modules in this order (keeping the settings of those it held already); return status 2 if there
-- is no such education offer.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblEduOffers WHERE id = @eduOffer_id) THEN 0 ELSE 2 END AS [@RETURN_VALUE];

DELETE FROM tblEduOfferModules
WHERE eduOffer_id = @eduOffer_id AND isTempVersion = 0 AND module_id NOT IN (SELECT "key" FROM @seminar_ids);
UPDATE tblEduOfferModules SET sortOrder = (SELECT s."value" FROM @seminar_ids s WHERE s."key" = tblEduOfferModules.module_id)
WHERE eduOffer_id = @eduOffer_id AND isTempVersion = 0;
INSERT INTO tblEduOfferModules (eduOffer_id, module_id, version, isTempVersion, moduleVersion, sortOrder)
SELECT @eduOffer_id, s."key", 1, 0, (SELECT MAX(version) FROM tblModules WHERE id = s."key" AND isTempVersion = 0), s."value"
FROM @seminar_ids s
WHERE @RETURN_VALUE = 0
  AND NOT EXISTS (SELECT 1 FROM tblEduOfferModules x WHERE x.eduOffer_id = @eduOffer_id AND x.module_id = s."key" AND x.isTempVersion = 0);
