-- sp_SetUserExternalReferences @userId, @azureId, @gutberatenId, @netucateId, @viteroId: stores the user's ids in other
-- systems.
INSERT INTO tblUserExternalReferences (user_id, azureAD_id, gutberaten_id, netucate_id, vitero_id)
VALUES (@userId, @azureId, @gutberatenId, @netucateId, @viteroId)
ON CONFLICT (user_id) DO UPDATE SET
    azureAD_id = excluded.azureAD_id, gutberaten_id = excluded.gutberaten_id,
    netucate_id = excluded.netucate_id, vitero_id = excluded.vitero_id;
