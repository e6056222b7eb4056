-- sp_DeleteTempVersion @id, @version, @tableName, @idColumnName: removes the temporary version @version of the object @id
-- (its identifier column @idColumnName) of the versioned table @tableName, i.e. its rows in @tableName_temp (see sp_CommitVersion).
SELECT 'DELETE FROM ' || @tableName || '_temp WHERE ' || @idColumnName || ' = @id COLLATE NOCASE AND version = @version;' AS [@sql];

EXEC (@sql);

SELECT 0 AS [@RETURN_VALUE];
