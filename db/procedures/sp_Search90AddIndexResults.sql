-- sp_Search90AddIndexResults @user_id, @search_id, @item_ids typeGuidList, @rank: adds the items the index search found to the results of the search (those there already keep theirs)
INSERT INTO tblSearchResults (user_id, item_id, search_id, rank, created)
SELECT DISTINCT @user_id, x.id, @search_id, @rank, getdate() FROM @item_ids x
WHERE NOT EXISTS (SELECT 1 FROM tblSearchResults r WHERE r.search_id = @search_id AND r.item_id = x.id);
