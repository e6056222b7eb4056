-- sp_RemoveUserItemStatus @id: removes the status entry; return 1: there is none
DELETE FROM tblStatusUserItemHistory WHERE id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
