-- sp_CreateEduOfferTempVersion @id, @mandator_id, @sortOrder, @isMandatory, @weight, @version (in/out): writes a
-- temporary version of the education offer (committed by sp_CommitVersion); @version receives it.
SELECT ifnull((SELECT MAX(version) FROM tblEduOffers WHERE id = @id), 0) + 1 AS [@version];

INSERT INTO tblEduOffers (id, version, isTempVersion, mandator_id, sortOrder, isMandatory, weight)
VALUES (@id, @version, 1, @mandator_id, @sortOrder, ifnull(@isMandatory, 0), @weight);

SELECT 0 AS [@RETURN_VALUE];
