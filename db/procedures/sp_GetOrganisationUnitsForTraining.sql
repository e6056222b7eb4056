-- sp_GetOrganisationUnitsForTraining @mandator_id, @trainingTitle_id, @hasFunctionForAllMandators,
-- @hasFunctionForAllOrgUnits, @user_id: the organisation unit tree for the seats of the training title's events: the
-- root of the mandator (its id; the mandator's name when it has no row) and its units (not deleted), with
-- @hasFunctionForAllMandators 1 also those of each mandator the training title is offered to; all of the units with
-- @hasFunctionForAllOrgUnits 1, else those the user is manager or delegate of and the units below them
-- (fn_GetManagedOrganisationUnits); children '1'/'0'.
DROP TABLE IF EXISTS temp.seatMandators;
CREATE TEMP TABLE seatMandators AS
SELECT id, name FROM tableMandators
WHERE id = @mandator_id
   OR (@hasFunctionForAllMandators = 1 AND id IN (SELECT mandator_id FROM tblTrainingTitlesMandators WHERE trainingTitle_id = @trainingTitle_id));

SELECT CAST(m.id AS uniqueidentifier) AS id, CAST(NULL AS uniqueidentifier) AS parent_id, CAST(m.id AS uniqueidentifier) AS mandator_id,
    CAST(m.name AS nvarchar(255)) AS title, CAST(NULL AS nvarchar(255)) AS codekey, CAST(1 AS int) AS nodeType, CAST('1' AS nvarchar(1)) AS children
FROM temp.seatMandators m
WHERE NOT EXISTS (SELECT 1 FROM tblOrganisationUnits r WHERE r.id = m.id)
UNION ALL
SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c WHERE c.parent_id = ou.id AND c.deleted = 0) THEN '1' ELSE '0' END
FROM tblOrganisationUnits ou
WHERE ou.mandator_id IN (SELECT id FROM temp.seatMandators)
  AND ou.id IN (SELECT id FROM dbo.fn_GetManagedOrganisationUnits(@user_id, NULL, ifnull(@hasFunctionForAllOrgUnits, 0)));

DROP TABLE temp.seatMandators;
