-- sp_UpdateServer @id, @url, @unc, @description, @uncReplication: changes the address, shared folder, description and
-- replica folder of the server. Return status 0; 1 when there is no such server.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblServers WHERE id = @id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];

UPDATE tblServers SET url = @url, unc = @unc, description = @description, uncReplication = @uncReplication
WHERE id = @id;
