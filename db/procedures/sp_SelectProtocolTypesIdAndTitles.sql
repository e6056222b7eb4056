-- sp_SelectProtocolTypesIdAndTitles @mandatorId: id and title of the protocol types (current object rows, not deleted) of a mandator (NULL: of all), by title
SELECT o.id, o.title
FROM tblProtocolTypes p JOIN tblObjects o ON o.id = p.id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE o.deleted IS NULL AND (@mandatorId IS NULL OR o.mandator_id = @mandatorId)
ORDER BY o.title;
