-- sp_ApplyTargetGroupsToEduOffer @eduOffer_id, @vchTarGrpsAdd, @vchTarGrpsRemove: removes the target groups of the
-- comma-separated id list @vchTarGrpsRemove from the education offer and adds those of @vchTarGrpsAdd; returns 2 (and
-- changes nothing) for an unknown offer, 1 when an id to add names no target group.
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM tblEduOffers WHERE id = @eduOffer_id) THEN 2
            WHEN ifnull(@vchTarGrpsAdd, '') <> '' AND length(@vchTarGrpsAdd) - length(replace(@vchTarGrpsAdd, ',', '')) + 1
                 > (SELECT COUNT(*) FROM tblTargetGroups tg WHERE ',' || replace(@vchTarGrpsAdd, ' ', '') || ',' LIKE '%,' || tg.id || ',%') THEN 1
            ELSE 0 END AS [@RETURN_VALUE];
DELETE FROM tblEduOfferTargetGroups
WHERE @RETURN_VALUE = 0 AND eduOffer_id = @eduOffer_id
  AND ',' || replace(ifnull(@vchTarGrpsRemove, ''), ' ', '') || ',' LIKE '%,' || targetGroup_id || ',%';

INSERT INTO tblEduOfferTargetGroups (eduOffer_id, targetGroup_id)
SELECT lower(@eduOffer_id), tg.id
FROM tblTargetGroups tg
WHERE @RETURN_VALUE = 0 AND ',' || replace(ifnull(@vchTarGrpsAdd, ''), ' ', '') || ',' LIKE '%,' || tg.id || ',%'
  AND NOT EXISTS (SELECT 1 FROM tblEduOfferTargetGroups x WHERE x.eduOffer_id = @eduOffer_id AND x.targetGroup_id = tg.id);
