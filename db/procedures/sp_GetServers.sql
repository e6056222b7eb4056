-- sp_GetServers: the servers of the platform (id, type, location, url, unc, description, uncReplication), by type and
-- location. Return status 0.
SELECT id, type, location, url, unc, description, uncReplication
FROM tblServers
ORDER BY type, location;
