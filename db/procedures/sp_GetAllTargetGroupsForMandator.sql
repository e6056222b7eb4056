-- sp_GetAllTargetGroupsForMandator @MandatorId, @defaultForLibrary: the mandator's target groups (id, title), only the
-- default target groups of the library (defaultforlibrary 1) or only the others (0) when @defaultForLibrary is given.
SELECT tg.id, tg.title
FROM tblTargetGroups tg
WHERE tg.mandator_id = @MandatorId
  AND (@defaultForLibrary IS NULL OR tg.defaultforlibrary = @defaultForLibrary)
ORDER BY tg.title;
