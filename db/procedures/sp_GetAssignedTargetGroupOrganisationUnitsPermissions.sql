-- sp_GetAssignedTargetGroupOrganisationUnitsPermissions @tgId, @mandator_id, @version: the organisation units the target
-- group @tgId is visible for, with the right (permission), as of version @version of the target group (all when NULL).
SELECT p.organisationUnit_id, p.permission
FROM tblTargetGroupsOUPermissions p
JOIN tblTargetGroups tg ON tg.versioning_id = p.targetGroupVersioning_id
WHERE tg.id = @tgId
  AND (@mandator_id IS NULL OR tg.mandator_id = @mandator_id)
  AND (@version IS NULL OR p.version <= @version);

SELECT 0 AS [@RETURN_VALUE];
