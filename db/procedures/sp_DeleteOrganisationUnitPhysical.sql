-- sp_DeleteOrganisationUnitPhysical @current_user_id, @organisationUnit_id, @mandator_id, @defaultOrgUnit: deletes the
-- mandator's organisation unit and all units below it, with what hangs on them: their address, the rights of the units
-- on items and target groups, the mail template variants' units, the seats of training events, the education catalogue
-- units and the training events' organizer unit (set to none, the event changed by @current_user_id); their users go to
-- @defaultOrgUnit (as employees; when it is a unit) when they have no other unit left. The result: what depended on the
-- units (organisationUnitDependency, OrganisationUnitDependencies: 1 organizer of a training, 2 right on an item, 4
-- right on a target group, 8 mail template variant, 16 condition of a target group assignment rule (which stays), 32
-- seats of a training), dependentItemType, dependentItemTitle and the unit (organisationUnitTitleCodekey: title (code
-- key)).
DROP TABLE IF EXISTS temp.goneUnits;
CREATE TEMP TABLE goneUnits AS
WITH RECURSIVE below(id) AS (
    SELECT id FROM tblOrganisationUnits WHERE id = @organisationUnit_id AND mandator_id = @mandator_id
    UNION SELECT c.id FROM tblOrganisationUnits c JOIN below b ON c.parent_id = b.id
)
SELECT ou.id, ou.codekey, ou.address_id, ifnull(ou.title, '') || ' (' || ifnull(ou.codekey, '') || ')' AS titleCodekey
FROM tblOrganisationUnits ou JOIN below b ON b.id = ou.id;

DROP TABLE IF EXISTS temp.ouDependencies;
CREATE TEMP TABLE ouDependencies AS
SELECT 1 AS organisationUnitDependency, 2 AS dependentItemType, i.title AS dependentItemTitle, g.titleCodekey
FROM tblTrainings t JOIN temp.goneUnits g ON g.id = t.organizer_id LEFT JOIN vItemsCurrent i ON i.id = t.trainingTitle_id
UNION ALL SELECT 2, i.itemType_id, i.title, g.titleCodekey
FROM tblItemsOUPermissions p JOIN temp.goneUnits g ON g.id = p.organisationUnit_id JOIN vItemsCurrent i ON i.id = p.item_id
WHERE p.isTempVersion = 0 GROUP BY p.item_id, g.id
UNION ALL SELECT 4, NULL, tg.title, g.titleCodekey
FROM tblTargetGroupsOUPermissions p JOIN temp.goneUnits g ON g.id = p.organisationUnit_id JOIN tblTargetGroups tg ON tg.versioning_id = p.targetGroupVersioning_id
UNION ALL SELECT 8, NULL, mt.codekey, g.titleCodekey
FROM tblMailTemplateVariantOrgUnits v JOIN temp.goneUnits g ON g.id = v.organisationUnit_id JOIN tblMailTemplates mt ON mt.variant_id = v.variant_id
UNION ALL SELECT 16, NULL, r.title, g.titleCodekey
FROM tblTargetGroupAssignmentUserConditions c JOIN temp.goneUnits g ON (c.fieldName = 'organisationunit_id' AND c.value = g.id) OR (c.fieldName = 'codekey' AND c.value = g.codekey)
JOIN tblTargetGroupAssignmentRules r ON r.query_id = c.query_id
UNION ALL SELECT 32, 2, i.title, g.titleCodekey
FROM tblTrainingsOrgUnitSeats s JOIN temp.goneUnits g ON g.id = s.organisationUnit_id JOIN tblTrainings t ON t.id = s.training_id
LEFT JOIN vItemsCurrent i ON i.id = t.trainingTitle_id;

UPDATE tblTrainings SET organizer_id = NULL, changed = getdate(), changedBy_user_id = @current_user_id WHERE organizer_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblItemsOUPermissions WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblTargetGroupsOUPermissions WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblTargetGroupsOUPermissions_temp WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblMailTemplateVariantOrgUnits WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblTrainingsOrgUnitSeats WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblItemEduCatalogOrganisationUnits WHERE organisationUnit_id IN (SELECT id FROM temp.goneUnits);

-- the users who keep no unit go to the default unit
INSERT INTO tblUsersOrganisationUnits (user_id, organisationunit_id, position, isManualAssignment)
SELECT DISTINCT uo.user_id, lower(@defaultOrgUnit), 0, 1
FROM tblUsersOrganisationUnits uo
WHERE uo.organisationunit_id IN (SELECT id FROM temp.goneUnits)
  AND @defaultOrgUnit IN (SELECT id FROM tblOrganisationUnits WHERE id NOT IN (SELECT id FROM temp.goneUnits))
  AND NOT EXISTS (SELECT 1 FROM tblUsersOrganisationUnits x
                  WHERE x.user_id = uo.user_id AND x.organisationunit_id NOT IN (SELECT id FROM temp.goneUnits));
DELETE FROM tblUsersOrganisationUnits WHERE organisationunit_id IN (SELECT id FROM temp.goneUnits);

DELETE FROM tblOrganisationUnits WHERE id IN (SELECT id FROM temp.goneUnits);
DELETE FROM tblAddresses WHERE id IN (SELECT address_id FROM temp.goneUnits)
  AND id NOT IN (SELECT address_id FROM tblOrganisationUnits WHERE address_id IS NOT NULL);

SELECT CAST(organisationUnitDependency AS int) AS organisationUnitDependency, CAST(dependentItemType AS int) AS dependentItemType,
    CAST(dependentItemTitle AS nvarchar(255)) AS dependentItemTitle, CAST(titleCodekey AS nvarchar(255)) AS organisationUnitTitleCodekey
FROM temp.ouDependencies
ORDER BY organisationUnitDependency, dependentItemTitle;

DROP TABLE temp.ouDependencies;
DROP TABLE temp.goneUnits;
