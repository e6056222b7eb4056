-- sp_ReorderTutorsOnTheme @tutors (typeIntList), @theme_id, @sortIndex: moves the given tutors of the theme (in their
-- order) to the position @sortIndex (0-based) of the theme's other tutors; the others keep their order around them.
DROP TABLE IF EXISTS temp.tutorOrder;
CREATE TEMP TABLE tutorOrder AS
SELECT user_id, row_number() OVER (ORDER BY sortOrder, user_id) AS pos,
       CASE WHEN user_id IN (SELECT id FROM @tutors) THEN 1 ELSE 0 END AS moved
FROM tblItemTutors WHERE item_id = @theme_id;

UPDATE tblItemTutors SET sortOrder = (
    SELECT CASE WHEN o.moved = 1 THEN @sortIndex + (SELECT COUNT(*) FROM temp.tutorOrder m WHERE m.moved = 1 AND m.pos < o.pos)
                ELSE (SELECT COUNT(*) FROM temp.tutorOrder r WHERE r.moved = 0 AND r.pos < o.pos)
                   + CASE WHEN (SELECT COUNT(*) FROM temp.tutorOrder r WHERE r.moved = 0 AND r.pos < o.pos) >= @sortIndex
                          THEN (SELECT COUNT(*) FROM temp.tutorOrder m WHERE m.moved = 1) ELSE 0 END END
    FROM temp.tutorOrder o WHERE o.user_id = tblItemTutors.user_id)
WHERE item_id = @theme_id;

DROP TABLE temp.tutorOrder;
