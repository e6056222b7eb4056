-- sp_GetAssignedProtocolType @trainingTitleId: the protocol type of a training title (id, title)
SELECT p.id, o.title
FROM tblTrainingTitles tt JOIN tblProtocolTypes p ON p.id = tt.protocolType_id
LEFT JOIN tblObjects o ON o.id = p.id AND o.version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = p.id)
WHERE tt.id = @trainingTitleId;
