-- sp_GetRootOrganisationUnitsForUser @user_id, @hasFunction, @includeNotAssigned, @includeNonManagedOUs, @mandator_id:
-- the top units of the mandator's organisation unit tree the user sees: with @includeNonManagedOUs 1 the mandator's top
-- units (right below its root) that hold a unit he may see, else the top ones of the units he may see (all with
-- @hasFunction 1, else those he is manager or delegate of and the units below them: fn_GetManagedOrganisationUnits);
-- the node of the users not assigned (nodeType 100) only with @includeNotAssigned 1; children '1'/'0'.
DROP TABLE IF EXISTS temp.userUnits;
CREATE TEMP TABLE userUnits AS SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@user_id, @mandator_id, @hasFunction);

WITH RECURSIVE withAbove(id) AS (
    SELECT id FROM temp.userUnits
    UNION SELECT c.parent_id FROM withAbove a JOIN tblOrganisationUnits c ON c.id = a.id WHERE @includeNonManagedOUs = 1
)
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.id IN (SELECT id FROM withAbove)) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tblOrganisationUnits ou
WHERE ou.deleted = 0 AND ou.mandator_id = @mandator_id AND ou.id IN (SELECT id FROM withAbove)
  AND NOT EXISTS (SELECT 1 FROM tblOrganisationUnits p WHERE p.id = ou.parent_id AND p.id IN (SELECT id FROM withAbove))
  AND (ou.nodeType <> 100 OR ifnull(@includeNotAssigned, 1) = 1)
ORDER BY ou.title;

DROP TABLE temp.userUnits;
