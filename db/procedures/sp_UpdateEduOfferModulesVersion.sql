-- sp_UpdateEduOfferModulesVersion @eduOffer_id: sets the module versions of the education offer's modules to the
-- modules' current versions.
UPDATE tblEduOfferModules
SET moduleVersion = (SELECT MAX(m.version) FROM tblModules m WHERE m.id = tblEduOfferModules.module_id AND m.isTempVersion = 0)
WHERE eduOffer_id = @eduOffer_id AND isTempVersion = 0;

SELECT 0 AS [@RETURN_VALUE];
