-- fn_GetMediaItemPathFromId(@id, @file_id, @separator): the path of the media library entry @id (without it: the entry of the file @file_id): the names from the top down, each after @separator, a folder's path ending in @separator
WITH RECURSIVE up(level, id, parent_id, name) AS (
    SELECT 0, m.id, m.parent_id, m.name FROM tblMedia m
    WHERE m.id = ifnull(@id, (SELECT f.id FROM tblMedia f WHERE f.file_id = @file_id LIMIT 1))
    UNION ALL
    SELECT u.level + 1, m.id, m.parent_id, m.name FROM tblMedia m JOIN up u ON m.id = u.parent_id
)
SELECT (SELECT group_concat(@separator || name, '') FROM (SELECT name FROM up ORDER BY level DESC))
       || CASE WHEN (SELECT isDirectory FROM tblMedia WHERE id = (SELECT id FROM up WHERE level = 0)) = 1 THEN @separator ELSE '' END
WHERE EXISTS (SELECT 1 FROM up)
