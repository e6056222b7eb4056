-- sp_GetObject @id, @version: the object in that version (else its current one), with who created, changed and deleted
-- it; return status 1 if there is none.
SELECT o.id, o.version, o.mandator_id, o.objectType, o.title, o.titleForLearners, o.titleForLearners AS titleForLearnersAdmin,
       o.description, o.created,
       trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy, o.modified,
       trim(ifnull(mu.firstname, '') || ' ' || ifnull(mu.lastname, '')) AS modifiedBy, o.deleted,
       o.deletedBy_user_id, trim(ifnull(du.firstname, '') || ' ' || ifnull(du.lastname, '')) AS deletedBy
FROM tblObjects o
LEFT JOIN v_Users cu ON cu.intUserCn = o.createdBy_user_id
LEFT JOIN v_Users mu ON mu.intUserCn = o.modifiedBy_user_id
LEFT JOIN v_Users du ON du.intUserCn = o.deletedBy_user_id
WHERE o.id = @id
  AND ((@version IS NULL AND o.isTempVersion = 0
        AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0))
       OR o.version = @version);

SELECT CASE WHEN EXISTS (SELECT 1 FROM tblObjects WHERE id = @id AND (@version IS NULL OR version = @version))
            THEN 0 ELSE 1 END AS [@RETURN_VALUE];
