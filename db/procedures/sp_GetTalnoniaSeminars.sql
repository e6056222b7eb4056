-- sp_GetTalnoniaSeminars @mandator_id, @sortOrder, @cursorPos, @recordsPerPage, @recordsInDatabase OUTPUT: a page of the mandator's Talnonia seminars by title (sortOrder 0 ascending, 1 descending; cursorPos from 1)
SELECT COUNT(*) AS [@recordsInDatabase] FROM tblTalnoniaSeminars WHERE mandator_id = @mandator_id;
SELECT id, mandator_id, title, description, created, createdBy_user_id, changed, changedBy_user_id
FROM tblTalnoniaSeminars WHERE mandator_id = @mandator_id
ORDER BY CASE WHEN @sortOrder = 1 THEN NULL ELSE title END ASC, CASE WHEN @sortOrder = 1 THEN title END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
