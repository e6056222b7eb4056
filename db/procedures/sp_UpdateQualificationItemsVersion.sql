-- sp_UpdateQualificationItemsVersion @id: the qualification's set of items changed (items assigned or removed one by
-- one): the set gets the next version. Return 1: the qualification has no items.
SELECT ifnull((SELECT MAX(version) FROM tblQualificationsItems WHERE qualification_id = @id), 0) + 1 AS [@version];
UPDATE tblQualificationsItems SET version = @version WHERE qualification_id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
