-- sp_GetTrainingEventsMandatorsSeats @mandator_ids (typeGuidList), @trainingTitle_id: per event of the title and mandator of the list, the seats of the mandator's organisation units and of its root unit (whose id is the mandator's) (seatCount, releasedSeatCount) and the users booked on them (bookedUserCount)
SELECT t.id AS training_id, m.id AS mandator_id, m.name AS mandatorName, i.title, t.startDate, t.endDate,
    CAST(ifnull(SUM(o.seatCount), 0) AS int) AS seatCount, CAST(ifnull(SUM(o.releasedSeatCount), 0) AS int) AS releasedSeatCount,
    CAST((SELECT COUNT(*) FROM vUserTrainingLastStatus s LEFT JOIN tblOrganisationUnits su ON su.id = s.organisationUnit_id
        WHERE s.training_id = t.id AND ifnull(su.mandator_id, s.organisationUnit_id) = m.id AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED')) AS int) AS bookedUserCount
FROM tblTrainings t
JOIN tableMandators m ON m.id IN (SELECT id FROM @mandator_ids)
LEFT JOIN vItemsCurrent i ON i.id = t.id
LEFT JOIN tblTrainingsOrgUnitSeats o ON o.training_id = t.id
    AND (o.organisationUnit_id = m.id OR o.organisationUnit_id IN (SELECT ou.id FROM tblOrganisationUnits ou WHERE ou.mandator_id = m.id))
WHERE t.trainingTitle_id = @trainingTitle_id
GROUP BY t.id, m.id, m.name, i.title, t.startDate, t.endDate
ORDER BY t.startDate, m.name;
