-- sp_DeleteOnImportOrganisationUnitPhysical @current_user_id, @organisationUnit_id, @mandator_id, @defaultOrgUnit:
-- deletes an organisation unit that an import of the structure no longer has, but not the units below it: they move up
-- to its parent (the import places them anew). Then the unit goes as sp_DeleteOrganisationUnitPhysical deletes it,
-- which gives the result: what depended on it (OrganisationUnitDependency, DependentItemType, DependentItemTitle,
-- OrganisationUnitTitleCodekey).
UPDATE tblOrganisationUnits
SET parent_id = (SELECT p.parent_id FROM tblOrganisationUnits p WHERE p.id = @organisationUnit_id),
    modified = getdate(), modifiedBy = @current_user_id
WHERE parent_id = @organisationUnit_id AND mandator_id = @mandator_id;

EXEC sp_DeleteOrganisationUnitPhysical @current_user_id, @organisationUnit_id, @mandator_id, @defaultOrgUnit;
