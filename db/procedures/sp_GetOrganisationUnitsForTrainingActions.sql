-- sp_GetOrganisationUnitsForTrainingActions @mandator_id, @multiMandatorMode, @user_id, @training_id: the organisation
-- units the user may book the training event's participants for (fn_GetOrganisationUnitsForTrainingActions), with
-- whether they have such units below them (children '1'/'0') and the event's seats of each unit (seatCount,
-- releasedSeatCount; 0 without).
DROP TABLE IF EXISTS temp.taUnits;
CREATE TEMP TABLE taUnits AS SELECT id FROM dbo.fn_GetOrganisationUnitsForTrainingActions(@mandator_id, @multiMandatorMode, @user_id, @training_id);

SELECT ou.id, ou.parent_id, ou.mandator_id, ou.title, ou.codekey, ou.nodeType,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblOrganisationUnits c JOIN temp.taUnits t ON t.id = c.id WHERE c.parent_id = ou.id) THEN '1' ELSE '0' END AS nvarchar(1)) AS children,
    CAST(ifnull(s.seatCount, 0) AS int) AS seatCount, CAST(ifnull(s.releasedSeatCount, 0) AS int) AS releasedSeatCount
FROM tblOrganisationUnits ou
JOIN temp.taUnits u ON u.id = ou.id
LEFT JOIN tblTrainingsOrgUnitSeats s ON s.training_id = @training_id AND s.organisationUnit_id = ou.id
ORDER BY ou.title;

DROP TABLE temp.taUnits;
