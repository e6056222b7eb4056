-- sp_GetOrganisationUnitsForExport @mandator_id: the mandator's organisation units that are not deleted (no root and no
-- node of the users not assigned), each after the unit above it, with all their data (as sp_GetOrganisationUnit) and
-- whether they have children ('1'/'0').
WITH RECURSIVE tree(id, depth, sortPath) AS (
    SELECT ou.id, 0, ou.title FROM tblOrganisationUnits ou
    WHERE ou.mandator_id = @mandator_id AND ou.deleted = 0 AND ou.nodeType = 10
      AND NOT EXISTS (SELECT 1 FROM tblOrganisationUnits p WHERE p.id = ou.parent_id AND p.deleted = 0 AND p.nodeType = 10)
    UNION ALL SELECT c.id, t.depth + 1, t.sortPath || '/' || c.title
    FROM tree t JOIN tblOrganisationUnits c ON c.parent_id = t.id AND c.deleted = 0 AND c.nodeType = 10 WHERE t.depth < 100
)
SELECT ou.id, ou.mandator_id, ou.parent_id, ou.title, ou.description, ou.codekey, ou.costcentre, ou.email, ou.nodeType,
    ou.address_id, ou.senderEmail, ou.senderFriendlyName, ou.groupMailbox, ou.mailSignature, ou.reportLevel,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.deleted = 0) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tree t JOIN tblOrganisationUnits ou ON ou.id = t.id
ORDER BY t.depth, t.sortPath;
