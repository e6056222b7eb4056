-- sp_GetMediaChildItems @mandator_id, @parentFolderPath, @searchPatterns, @mediaStructureType, @fileClass, @globalSearchValue: the entries of the folder whose path (the folder names in order, typeStringList; empty names ignored) is given, whose name matches the pattern (* any characters), files and/or folders (0 both, 1 files, 2 folders), of a file class, containing a search text
WITH RECURSIVE segments(n, name) AS (
    SELECT row_number() OVER (ORDER BY rowid), text FROM @parentFolderPath WHERE ifnull(text, '') <> ''
), folders(level, id) AS (
    SELECT 0, '00000000-0000-0000-0000-000000000000'
    UNION ALL
    SELECT f.level + 1, m.id
    FROM folders f
    JOIN segments s ON s.n = f.level + 1
    JOIN tblMedia m ON m.mandator_id = @mandator_id AND m.parent_id = f.id AND m.name = s.name AND m.isDirectory = 1
)
SELECT c.id, c.mandator_id, c.parent_id, c.name, c.mimeType, c.isDirectory, c.size, c.file_id, c.created, c.modified
FROM tblMedia c
LEFT JOIN tblFiles f ON f.id = c.file_id
WHERE c.mandator_id = @mandator_id
  AND c.parent_id = (SELECT id FROM folders WHERE level = (SELECT COUNT(*) FROM segments))
  AND c.name LIKE replace(ifnull(@searchPatterns, '*'), '*', '%')
  AND (ifnull(@mediaStructureType, 0) = 0 OR (@mediaStructureType = 1 AND c.isDirectory = 0) OR (@mediaStructureType = 2 AND c.isDirectory = 1))
  AND (@fileClass IS NULL OR f.fileClass = @fileClass)
  AND (@globalSearchValue IS NULL OR c.name LIKE '%' || @globalSearchValue || '%')
ORDER BY c.isDirectory DESC, c.name;
