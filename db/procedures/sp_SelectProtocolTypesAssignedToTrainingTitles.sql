-- sp_SelectProtocolTypesAssignedToTrainingTitles @protocolTypeIds: of the given protocol types, id and title of those a training title uses, by title
SELECT o.id, o.title
FROM tblProtocolTypes p JOIN tblObjects o ON o.id = p.id AND o.isTempVersion = 0
    AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = o.id AND x.isTempVersion = 0)
WHERE p.id IN (SELECT id FROM @protocolTypeIds) AND EXISTS (SELECT 1 FROM tblTrainingTitles tt WHERE tt.protocolType_id = p.id)
ORDER BY o.title;
