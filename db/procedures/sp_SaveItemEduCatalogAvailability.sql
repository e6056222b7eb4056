-- sp_SaveItemEduCatalogAvailability @item_id, @targetGroupIds (typeIntList), @organisationUnitIds (typeGuidList):
-- replaces the target groups and organisation units the item is available to in the education catalog.
DELETE FROM tblItemEduCatalogTargetGroups WHERE item_id = @item_id;
INSERT INTO tblItemEduCatalogTargetGroups (item_id, targetGroup_id)
SELECT DISTINCT @item_id, id FROM @targetGroupIds WHERE id IS NOT NULL;

DELETE FROM tblItemEduCatalogOrganisationUnits WHERE item_id = @item_id;
INSERT INTO tblItemEduCatalogOrganisationUnits (item_id, organisationUnit_id)
SELECT DISTINCT @item_id, id FROM @organisationUnitIds WHERE id IS NOT NULL;

SELECT 0 AS [@RETURN_VALUE];
