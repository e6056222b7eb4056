-- fn_GetOUDependencies(@organisationUnitId): what depends on the organisation unit itself (not on the units below it),
-- which deleting it touches: the sum of the flags (OrganisationUnitDependencies) that hold, of the kinds
-- sp_DeleteOrganisationUnitPhysical lists: 1 it organizes a training event, 2 it has a right on an item, 4 on a target
-- group, 8 a mail template variant is for it and other units, 16 a target group assignment rule's condition names its
-- code key, 32 it has seats of a training event, 64 a mail template variant is for it alone (and is left for none); 0
-- when nothing depends on it.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainings dt WHERE dt.organizer_id = @organisationUnitId) THEN 1 ELSE 0 END
    + CASE WHEN EXISTS (SELECT 1 FROM tblItemsOUPermissions dp WHERE dp.organisationUnit_id = @organisationUnitId AND dp.isTempVersion = 0) THEN 2 ELSE 0 END
    + CASE WHEN EXISTS (SELECT 1 FROM tblTargetGroupsOUPermissions dg WHERE dg.organisationUnit_id = @organisationUnitId) THEN 4 ELSE 0 END
    + ifnull((SELECT max(dv.others > 0) * 8 + max(dv.others = 0) * 64 FROM (SELECT (SELECT count(*) FROM tblMailTemplateVariantOrgUnits dw
            WHERE dw.variant_id = dm.variant_id AND dw.organisationUnit_id <> dm.organisationUnit_id) AS others
        FROM tblMailTemplateVariantOrgUnits dm WHERE dm.organisationUnit_id = @organisationUnitId) dv), 0)
    + 16 * ifnull((SELECT fn_IsOrgUnitCodekeyUsedInTGAssignmentRule(du.codekey, du.mandator_id) FROM tblOrganisationUnits du WHERE du.id = @organisationUnitId), 0)
    + CASE WHEN EXISTS (SELECT 1 FROM tblTrainingsOrgUnitSeats ds WHERE ds.organisationUnit_id = @organisationUnitId) THEN 32 ELSE 0 END
