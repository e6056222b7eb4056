-- LOCAL PLACEHOLDER (not committed; i19b owns sp_GetQualifications)
SELECT o.id, o.title FROM tblObjects o WHERE o.objectType = 1 AND o.mandator_id = @mandator_id AND @item_id IS NULL AND @tg_id IS NULL;
