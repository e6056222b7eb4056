-- sp_GetLOMIds: the LOM elements (id, name) of the metadata of manifests.
SELECT id, name FROM tblLOMs ORDER BY name;
