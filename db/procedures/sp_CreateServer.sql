-- sp_CreateServer @type, @location, @url, @unc, @description, @uncReplication: adds a server of that type for the
-- location ('' or NULL: any location); its new id is the result. Return status 0.
SELECT lower(newid()) AS [@new_id];

INSERT INTO tblServers (id, type, location, url, unc, description, uncReplication)
VALUES (@new_id, @type, nullif(@location, ''), @url, @unc, @description, @uncReplication);

SELECT id FROM tblServers WHERE id = @new_id;
