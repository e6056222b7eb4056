-- sp_BookMediaForItem @media_id, @item_id, @quantity: books a quantity of a medium for an item
INSERT INTO tblItemsMedia (item_id, media_id, quantity) VALUES (@item_id, @media_id, @quantity)
ON CONFLICT (item_id, media_id) DO UPDATE SET quantity = excluded.quantity;
