-- sp_DeleteSearchResultsPhysical (@item_id): drops the stored search results (of one item, or all of them).
DELETE FROM tblSearchResults
WHERE @item_id IS NULL OR item_id = @item_id;
