-- sp_GetMandatorIdByName @name: the id of the mandator with that name (case-insensitive); no row if there is none.
SELECT id FROM tableMandators WHERE name = @name COLLATE NOCASE;
