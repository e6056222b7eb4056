-- sp_GetPopulatedOUsForTrainingActions @OuIds (typeGuidList), @mandator_id, @multiMandatorMode, @user_id, @training_id:
-- the tree of the organisation units @OuIds for the training actions: those of them the user may book the training
-- event's participants for (fn_GetOrganisationUnitsForTrainingActions) and, among those, the units above them (id,
-- parent_id, title, nodeType, children '1'/'0').
DROP TABLE IF EXISTS temp.taUnits;
CREATE TEMP TABLE taUnits AS SELECT id FROM dbo.fn_GetOrganisationUnitsForTrainingActions(@mandator_id, @multiMandatorMode, @user_id, @training_id);

WITH RECURSIVE shown(id) AS (
    SELECT id FROM @OuIds WHERE id IN (SELECT id FROM temp.taUnits)
    UNION SELECT p.id FROM tblOrganisationUnits p JOIN tblOrganisationUnits c ON c.parent_id = p.id JOIN shown s ON s.id = c.id
    WHERE p.id IN (SELECT id FROM temp.taUnits)
)
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c JOIN temp.taUnits t ON t.id = c.id WHERE c.parent_id = ou.id) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM tblOrganisationUnits ou
WHERE ou.id IN (SELECT id FROM shown)
ORDER BY ou.title;

DROP TABLE temp.taUnits;
