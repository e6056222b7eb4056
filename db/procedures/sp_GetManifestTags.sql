-- sp_GetManifestTags: the manifest tags (id, name) LOM metadata is filed under (general, item, resource).
SELECT id, name FROM tblManifestTags ORDER BY name;
