-- sp_BookMediaForItem @media_id, @item_id, @quantity: books a quantity of a medium for an item (event)
INSERT OR REPLACE INTO tblItemsMedia (item_id, media_id, quantity) VALUES (@item_id, @media_id, ifnull(@quantity, 1));
