-- sp_GetTrainingTitlesMandatorsNeededSeats @mandator_id, @trainingTitle_id: the mandators of a title with the seats they need (an empty mandator id: all of them)
SELECT m.trainingTitle_id, m.mandator_id, mm.name AS mandatorName, m.notes, m.neededSeats1, m.neededSeats2, m.neededSeats3,
    m.neededSeats4, m.neededSeats5, m.neededSeats6
FROM tblTrainingTitlesMandators m LEFT JOIN tableMandators mm ON mm.id = m.mandator_id
WHERE m.trainingTitle_id = @trainingTitle_id
    AND (@mandator_id IS NULL OR @mandator_id = '00000000-0000-0000-0000-000000000000' OR m.mandator_id = @mandator_id)
ORDER BY mm.name;
