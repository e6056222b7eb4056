-- sp_GetCategoriesByLibraryId @categoryType, @categoryContentType, @library_id, @language_id, @mandator_id: the categories of that kind in the language, Assigned not NULL for those of the library entry
SELECT c.id, c.title, c.sortOrder, lc.library_id AS Assigned
FROM tblCategories c
LEFT JOIN tblLibraryCategories lc ON lc.category_id = c.id AND lc.library_id = @library_id
WHERE c.mandator_id = @mandator_id AND c.categoryType = @categoryType AND c.categoryContentType = @categoryContentType AND c.language_id = @language_id
ORDER BY c.sortOrder, c.title;
