-- sp_DeleteTempVersion @id, @version, @tableName, @idColumnName: removes the temporary version @version of the object @id
-- (its identifier column @idColumnName) of the versioned table @tableName: its rows marked isTempVersion = 1 in the
-- table, or its rows in @tableName_temp (see sp_CommitVersion).
SELECT CASE WHEN EXISTS (SELECT 1 FROM pragma_table_info(@tableName) p WHERE p.name = 'isTempVersion')
    THEN 'DELETE FROM ' || @tableName || ' WHERE ' || @idColumnName || ' = @id COLLATE NOCASE AND version = @version AND isTempVersion = 1;'
    ELSE 'DELETE FROM ' || @tableName || '_temp WHERE ' || @idColumnName || ' = @id COLLATE NOCASE AND version = @version;' END AS [@sql];

EXEC (@sql);

SELECT 0 AS [@RETURN_VALUE];
