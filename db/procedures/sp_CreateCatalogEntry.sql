-- sp_CreateCatalogEntry @metadata_id, @catalog, @entry: files the metadata value under the catalog entry.
INSERT INTO tblCatalogEntries (metadata_id, catalog, entry) VALUES (@metadata_id, @catalog, @entry);

SELECT 0 AS [@RETURN_VALUE];
