-- sp_MoveTutorOnThemeToPage @users (typeIntList), @mandator_id, @requestingUserId, @requestingUserCanSeeAllOus,
-- @item_id, @pageIndex, @pageSize, @pattern1, @pattern2, @login, @division: moves the given tutors of the item to the
-- top of the page @pageIndex (0-based, @pageSize rows) of the list the filter gives (fn_GetItemTutorsFiltered, in the
-- tutors' order): before the tutor that starts that page (after the last one when the page is beyond the list).
DROP TABLE IF EXISTS temp.tutorOrder;
CREATE TEMP TABLE tutorOrder AS
SELECT user_id, row_number() OVER (ORDER BY sortOrder, user_id) AS pos,
       CASE WHEN user_id IN (SELECT id FROM @users) THEN 1 ELSE 0 END AS moved
FROM tblItemTutors WHERE item_id = @item_id;

SELECT (SELECT o.pos FROM dbo.fn_GetItemTutorsFiltered(@item_id, @mandator_id, @requestingUserId, @requestingUserCanSeeAllOus, @pattern1, @pattern2, @login, @division) f
        JOIN temp.tutorOrder o ON o.user_id = f.user_id
        WHERE o.moved = 0 ORDER BY o.pos LIMIT 1 OFFSET ifnull(@pageIndex, 0) * ifnull(@pageSize, 0)) AS [@targetPos];
SELECT (SELECT COUNT(*) FROM temp.tutorOrder r WHERE r.moved = 0 AND (@targetPos IS NULL OR r.pos < @targetPos)) AS [@sortIndex];

UPDATE tblItemTutors SET sortOrder = (
    SELECT CASE WHEN o.moved = 1 THEN @sortIndex + (SELECT COUNT(*) FROM temp.tutorOrder m WHERE m.moved = 1 AND m.pos < o.pos)
                ELSE (SELECT COUNT(*) FROM temp.tutorOrder r WHERE r.moved = 0 AND r.pos < o.pos)
                   + CASE WHEN (SELECT COUNT(*) FROM temp.tutorOrder r WHERE r.moved = 0 AND r.pos < o.pos) >= @sortIndex
                          THEN (SELECT COUNT(*) FROM temp.tutorOrder m WHERE m.moved = 1) ELSE 0 END END
    FROM temp.tutorOrder o WHERE o.user_id = tblItemTutors.user_id)
WHERE item_id = @item_id;

DROP TABLE temp.tutorOrder;
