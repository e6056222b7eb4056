-- sp_GetOrganisationUnitsForUser @user_id, @hasFunction, @includeNotAssigned, @includeNonManagedOUs, @includePath,
-- @mandator_id: the organisation units (not deleted) of the mandator (of every mandator when @mandator_id is NULL) the
-- user may see: all with @hasFunction 1, else those he is manager or delegate of and the units below them
-- (fn_GetManagedOrganisationUnits), isManaged 1; with @includeNonManagedOUs 1 also the units above those (isManaged 0),
-- so that the tree reaches them from the top; the node of the users not assigned (nodeType 100) only with
-- @includeNotAssigned 1; children '1'/'0': units below it; with @includePath 1 the titles from the top (orgUnitPath).
DROP TABLE IF EXISTS temp.userUnits;
CREATE TEMP TABLE userUnits AS SELECT id, 1 AS isManaged FROM dbo.fn_GetManagedOrganisationUnits(@user_id, @mandator_id, @hasFunction);

WITH RECURSIVE above(id) AS (
    SELECT p.id FROM temp.userUnits u JOIN tblOrganisationUnits c ON c.id = u.id JOIN tblOrganisationUnits p ON p.id = c.parent_id
    WHERE @includeNonManagedOUs = 1
    UNION SELECT p.id FROM above a JOIN tblOrganisationUnits c ON c.id = a.id JOIN tblOrganisationUnits p ON p.id = c.parent_id
)
INSERT INTO temp.userUnits (id, isManaged)
SELECT id, 0 FROM above WHERE id NOT IN (SELECT id FROM temp.userUnits);

WITH RECURSIVE path(id, unit_id, parent_id, orgUnitPath, depth) AS (
    SELECT id, id, parent_id, title, 0 FROM tblOrganisationUnits WHERE @includePath = 1 AND id IN (SELECT id FROM temp.userUnits)
    UNION ALL SELECT p.id, o.id, o.parent_id, o.title || ' / ' || p.orgUnitPath, p.depth + 1
    FROM path p JOIN tblOrganisationUnits o ON o.id = p.parent_id WHERE p.depth < 100
)
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.costcentre, ou.nodeType, CAST(u.isManaged AS bit) AS isManaged,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.id IN (SELECT id FROM temp.userUnits)) THEN '1' ELSE '0' END AS nvarchar(1)) AS children,
    CAST((SELECT orgUnitPath FROM path WHERE path.id = ou.id ORDER BY depth DESC LIMIT 1) AS nvarchar(-1)) AS orgUnitPath
FROM tblOrganisationUnits ou
JOIN temp.userUnits u ON u.id = ou.id
WHERE ou.nodeType <> 100 OR ifnull(@includeNotAssigned, 1) = 1
ORDER BY ou.title;

DROP TABLE temp.userUnits;
