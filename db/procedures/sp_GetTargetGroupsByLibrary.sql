-- sp_GetTargetGroupsByLibrary @library_id, @GetAll, @mandator_id, @tgm_user_id: the mandator's target groups (@GetAll 0: only those of the library entry; with @tgm_user_id only those the user manages), Assigned not NULL for those of the entry
SELECT t.id AS TarGrpId, t.title AS TarGrpName, lt.library_id AS Assigned
FROM tblTargetGroups t
LEFT JOIN tblLibraryTargetGroups lt ON lt.targetGroup_id = t.id AND lt.library_id = @library_id
WHERE t.mandator_id = @mandator_id AND (@GetAll = 1 OR lt.library_id IS NOT NULL)
  AND (@tgm_user_id IS NULL OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = t.id AND m.user_id = @tgm_user_id))
ORDER BY t.title;
