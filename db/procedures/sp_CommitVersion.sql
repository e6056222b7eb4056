-- sp_CommitVersion @id, @commitInfo (typeVersionCommitInfo: tableName, tableIdentifier, isRelationTable, hasRelations,
-- hasTempVersions): commits the temporary versions of the versioned object @id in each table the rows name.
-- A versioned table X has the object's identifier column (e.g. id, item_id, versioning_id) and a column version; a
-- sp_CreateXTempVersion writes a new version numbered the highest version of the object + 1. The temporary rows wait
-- in X_temp when there is such a table, declared in db/schema.sql right after X as CREATE TABLE X_temp AS SELECT * FROM X
-- WHERE 0 (e.g. tblTargetGroups, whose rows others refer to by key), else in X itself, marked isTempVersion = 1 (e.g.
-- the tables of the shared item base).
-- Commit, per table: a relation table (isRelationTable 1) with a temporary version (hasTempVersions 1, or temporary rows
-- present) drops the committed rows of the object and takes those of the temporary version (none when hasRelations is 0).
-- A main table: with X_temp the newest temporary row is inserted, in place of the row of the object when its key is
-- the same (INSERT OR REPLACE, so rows referring to it stay); without, its temporary rows become committed ones. Older
-- committed versions stay where the key includes the version. Then no temporary rows of the object are left.
SELECT group_concat(CASE WHEN NOT EXISTS (SELECT 1 FROM sqlite_master m WHERE m.type = 'table' AND m.name = c.tableName || '_temp' COLLATE NOCASE) THEN
        CASE WHEN c.isRelationTable = 1 THEN
            'DELETE FROM ' || c.tableName || ' WHERE ' || c.tableIdentifier || ' = @id COLLATE NOCASE AND isTempVersion = 0'
            || CASE WHEN c.hasTempVersions = 1 THEN '; ' ELSE ' AND EXISTS (SELECT 1 FROM ' || c.tableName || ' WHERE '
                || c.tableIdentifier || ' = @id COLLATE NOCASE AND isTempVersion = 1); ' END
        ELSE '' END
        || 'UPDATE ' || c.tableName || ' SET isTempVersion = 0 WHERE ' || c.tableIdentifier || ' = @id COLLATE NOCASE AND isTempVersion = 1;'
    ELSE
        CASE WHEN c.isRelationTable = 1 THEN
            'DELETE FROM ' || c.tableName || ' WHERE ' || c.tableIdentifier || ' = @id COLLATE NOCASE'
            || CASE WHEN c.hasTempVersions = 1 THEN '; ' ELSE ' AND EXISTS (SELECT 1 FROM ' || c.tableName || '_temp WHERE '
                || c.tableIdentifier || ' = @id COLLATE NOCASE); ' END
        ELSE '' END
        || 'INSERT OR REPLACE INTO ' || c.tableName || ' SELECT * FROM ' || c.tableName || '_temp WHERE ' || c.tableIdentifier
        || ' = @id COLLATE NOCASE AND version = (SELECT MAX(version) FROM ' || c.tableName || '_temp WHERE ' || c.tableIdentifier
        || ' = @id COLLATE NOCASE); '
        || 'DELETE FROM ' || c.tableName || '_temp WHERE ' || c.tableIdentifier || ' = @id COLLATE NOCASE;'
    END, ' ') AS [@sql]
FROM @commitInfo c;

EXEC (@sql);

SELECT 0 AS [@RETURN_VALUE];
