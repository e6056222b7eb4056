-- sp_GetPopulatedOUs @OuIds (typeGuidList): the tree of the organisation units @OuIds: they and all units above them
-- (not deleted; id, parent_id, mandator_id, title, codekey, nodeType, children '1'/'0': units below it), from the top
-- down.
WITH RECURSIVE shown(id, depth) AS (
    SELECT id, 0 FROM @OuIds
    UNION SELECT p.id, s.depth + 1 FROM shown s JOIN tblOrganisationUnits c ON c.id = s.id JOIN tblOrganisationUnits p ON p.id = c.parent_id
    WHERE s.depth < 100
)
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.deleted = 0) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tblOrganisationUnits ou
WHERE ou.deleted = 0 AND ou.id IN (SELECT id FROM shown)
ORDER BY (SELECT MAX(depth) FROM shown WHERE shown.id = ou.id) DESC, ou.title;
