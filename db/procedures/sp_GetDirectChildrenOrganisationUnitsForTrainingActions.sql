-- sp_GetDirectChildrenOrganisationUnitsForTrainingActions @mandator_id, @multiMandatorMode, @user_id, @training_id,
-- @parentOu_id: the units right below @parentOu_id among those the user may book the training event's participants for
-- (fn_GetOrganisationUnitsForTrainingActions); with children '1'/'0'.
DROP TABLE IF EXISTS temp.taUnits;
CREATE TEMP TABLE taUnits AS SELECT id FROM dbo.fn_GetOrganisationUnitsForTrainingActions(@mandator_id, @multiMandatorMode, @user_id, @training_id);

SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c JOIN temp.taUnits t ON t.id = c.id WHERE c.parent_id = ou.id) THEN '1' ELSE '0' END AS nvarchar(1)) AS children
FROM temp.taUnits u JOIN tblOrganisationUnits ou ON ou.id = u.id
WHERE ou.parent_id = @parentOu_id
ORDER BY ou.title;

DROP TABLE temp.taUnits;
