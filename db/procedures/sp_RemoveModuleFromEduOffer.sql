-- sp_RemoveModuleFromEduOffer @module_id, @eduOffer_id: takes the module out of the education offer.
DELETE FROM tblEduOfferModules WHERE eduOffer_id = @eduOffer_id AND module_id = @module_id AND isTempVersion = 0;

SELECT 0 AS [@RETURN_VALUE];
