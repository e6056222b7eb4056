-- sp_DeleteTempVersion @id, @version, @tableName, @idColumnName: removes the temporary version @version of the object @id
-- (its identifier column @idColumnName) of the versioned table @tableName: its rows in @tableName_temp when there is such
-- a table, else its rows marked isTempVersion = 1 in the table (see sp_CommitVersion).
SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM sqlite_master m WHERE m.type = 'table' AND m.name = @tableName || '_temp' COLLATE NOCASE)
    THEN 'DELETE FROM ' || @tableName || ' WHERE ' || @idColumnName || ' = @id COLLATE NOCASE AND version = @version AND isTempVersion = 1;'
    ELSE 'DELETE FROM ' || @tableName || '_temp WHERE ' || @idColumnName || ' = @id COLLATE NOCASE AND version = @version;' END AS [@sql];

EXEC (@sql);

SELECT 0 AS [@RETURN_VALUE];
