-- sp_CommitVersion @id, @commitInfo (typeVersionCommitInfo: tableName, tableIdentifier, isRelationTable, hasRelations,
-- hasTempVersions): commits the temporary versions of the versioned object @id in each table the rows name.
-- Versioned tables: a table X holds the committed version of each object (its identifier column, e.g. id, item_id,
-- versioning_id, and a column version); its temporary versions wait in X_temp, declared in db/schema.sql right after X
-- as CREATE TABLE X_temp AS SELECT * FROM X WHERE 0 (same columns in the same order). A sp_CreateXTempVersion inserts
-- the rows of a new version into X_temp with version = the highest version of the object in X and X_temp + 1.
-- Commit, per table: a main table (isRelationTable 0) takes the newest temporary row of the object in place of its
-- row (INSERT OR REPLACE on its key, so rows referring to it stay); a relation table with a temporary version
-- (hasTempVersions 1) drops the object's rows and takes those of its newest temporary version (none when hasRelations
-- is 0). Then the object's rows in X_temp are removed.
SELECT group_concat(
    CASE WHEN isRelationTable = 1 AND hasTempVersions = 1 THEN
        'DELETE FROM ' || tableName || ' WHERE ' || tableIdentifier || ' = @id COLLATE NOCASE; '
    ELSE '' END
    || CASE WHEN isRelationTable = 0 OR hasTempVersions = 1 THEN
        'INSERT OR REPLACE INTO ' || tableName || ' SELECT * FROM ' || tableName || '_temp WHERE ' || tableIdentifier
        || ' = @id COLLATE NOCASE AND version = (SELECT MAX(version) FROM ' || tableName || '_temp WHERE ' || tableIdentifier
        || ' = @id COLLATE NOCASE); '
    ELSE '' END
    || 'DELETE FROM ' || tableName || '_temp WHERE ' || tableIdentifier || ' = @id COLLATE NOCASE;', ' ') AS [@sql]
FROM @commitInfo;

EXEC (@sql);

SELECT 0 AS [@RETURN_VALUE];
