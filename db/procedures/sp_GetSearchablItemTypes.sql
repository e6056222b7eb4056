-- sp_GetSearchablItemTypes: the item types the search finds (id, name).
SELECT id, name FROM tblItemTypes WHERE isSearchable = 1 ORDER BY id;
