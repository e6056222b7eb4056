-- sp_ChangeTalnoniaSeminar @id, @title, @description, @current_user_id: changes a Talnonia seminar; return status 1 when there is no such seminar
UPDATE tblTalnoniaSeminars SET title = @title, description = @description, changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @id;
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
