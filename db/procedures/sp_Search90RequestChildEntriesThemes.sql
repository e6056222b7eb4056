-- sp_Search90RequestChildEntriesThemes @search_id, @item_id: the entries of the course structure of a theme that the search found (the theme is among its results), whose title holds one of the search's values (the values part of its key, before the first '#', separated by '|'), in their order
WITH RECURSIVE searchKey (rest) AS (
    SELECT substr(s.searchKey, 1, instr(s.searchKey, '#') - 1) || '|' FROM tblSearches s
    WHERE s.id = @search_id AND EXISTS (SELECT 1 FROM tblSearchResults r WHERE r.search_id = s.id AND r.item_id = @item_id)
), searchValues (value, rest) AS (
    SELECT substr(rest, 1, instr(rest, '|') - 1), substr(rest, instr(rest, '|') + 1) FROM searchKey
    UNION ALL
    SELECT substr(rest, 1, instr(rest, '|') - 1), substr(rest, instr(rest, '|') + 1) FROM searchValues WHERE rest <> ''
)
SELECT st.id, st.theme_id AS item_id, st.parent_id, st.title, st.identifier, st.href, st.sortOrder
FROM tblThemeStructures st
WHERE st.theme_id = @item_id AND st.isTempVersion = 0 AND st.visible = 1
  AND EXISTS (SELECT 1 FROM searchValues v WHERE v.value <> '' AND st.title LIKE '%' || v.value || '%')
ORDER BY st.sortOrder;
