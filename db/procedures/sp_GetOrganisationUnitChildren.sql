-- sp_GetOrganisationUnitChildren @mandator_id, @id: all organisation units below @id (children, their children, ...).
WITH RECURSIVE below(id, depth) AS (
    SELECT ou.id, 1 FROM tblOrganisationUnits ou WHERE ou.parent_id = @id AND ou.id <> @id AND ou.deleted = 0
    UNION SELECT ou.id, b.depth + 1 FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ou.deleted = 0 AND b.depth < 100
)
SELECT ou.id, ou.parent_id, ou.title, ou.codekey, ou.nodeType
FROM tblOrganisationUnits ou
WHERE ou.mandator_id = @mandator_id AND ou.id IN (SELECT id FROM below)
ORDER BY ou.title;
