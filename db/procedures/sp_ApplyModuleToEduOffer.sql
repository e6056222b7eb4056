-- sp_ApplyModuleToEduOffer @eduOffer_id, @module_id, @sortOrder, @isPrecondition, @dependsOnPreconditions: puts the
-- module into the education offer (changes its settings if it is there already).
UPDATE tblEduOfferModules
SET sortOrder = @sortOrder, isPrecondition = ifnull(@isPrecondition, 0), dependsOnPreconditions = ifnull(@dependsOnPreconditions, 0)
WHERE eduOffer_id = @eduOffer_id AND module_id = @module_id AND isTempVersion = 0;

INSERT INTO tblEduOfferModules (eduOffer_id, module_id, version, isTempVersion, moduleVersion, sortOrder, isPrecondition,
    dependsOnPreconditions)
SELECT @eduOffer_id, @module_id, 1, 0, (SELECT MAX(version) FROM tblModules WHERE id = @module_id AND isTempVersion = 0),
       @sortOrder, ifnull(@isPrecondition, 0), ifnull(@dependsOnPreconditions, 0)
WHERE NOT EXISTS (SELECT 1 FROM tblEduOfferModules WHERE eduOffer_id = @eduOffer_id AND module_id = @module_id AND isTempVersion = 0);

SELECT 0 AS [@RETURN_VALUE];
