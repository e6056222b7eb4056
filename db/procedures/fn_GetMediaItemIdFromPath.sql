-- fn_GetMediaItemIdFromPath(@mandator_id, @path): the id of the mandator's media library entry (folder or file) at the path (the names in order, typeStringList; empty names ignored), NULL when there is none
WITH RECURSIVE segments(n, name) AS (
    SELECT row_number() OVER (ORDER BY rowid), text FROM @path WHERE ifnull(text, '') <> ''
), entries(level, id) AS (
    SELECT 0, '00000000-0000-0000-0000-000000000000'
    UNION ALL
    SELECT e.level + 1, m.id
    FROM entries e
    JOIN segments s ON s.n = e.level + 1
    JOIN tblMedia m ON m.mandator_id = @mandator_id AND m.parent_id = e.id AND m.name = s.name
)
SELECT id FROM entries WHERE level = (SELECT COUNT(*) FROM segments) AND level > 0
