-- sp_GetEduOfferVersion @id, @version: the education offer's own columns (id, mandator_id, version, sortOrder,
-- isMandatory, weight) in that version, else the current one.
SELECT e.id, e.mandator_id, e.version, e.sortOrder, e.isMandatory, e.weight
FROM tblEduOffers e
WHERE e.id = @id
  AND ((@version IS NULL AND e.isTempVersion = 0
        AND e.version = (SELECT MAX(x.version) FROM tblEduOffers x WHERE x.id = e.id AND x.isTempVersion = 0))
       OR e.version = @version);
