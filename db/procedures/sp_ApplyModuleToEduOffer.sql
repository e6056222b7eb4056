-- sp_ApplyModuleToEduOffer @eduOffer_id, @module_id, @sortOrder, @isPrecondition, @dependsOnPreconditions: puts the
-- module into the education offer (changes its settings if it is there already).
UPDATE tblEduOfferModules
SET sortOrder = @sortOrder, isPrecondition = ifnull(@isPrecondition, 0), dependsOnPreconditions = ifnull(@dependsOnPreconditions, 0)
WHERE eduOffer_id = @eduOffer_id AND module_id = @module_id;

INSERT INTO tblEduOfferModules (eduOffer_id, module_id, version, moduleVersion, sortOrder, isPrecondition,
    dependsOnPreconditions)
SELECT @eduOffer_id, @module_id, 1, (SELECT MAX(version) FROM tblModules WHERE id = @module_id),
       @sortOrder, ifnull(@isPrecondition, 0), ifnull(@dependsOnPreconditions, 0)
WHERE NOT EXISTS (SELECT 1 FROM tblEduOfferModules WHERE eduOffer_id = @eduOffer_id AND module_id = @module_id);

SELECT 0 AS [@RETURN_VALUE];
