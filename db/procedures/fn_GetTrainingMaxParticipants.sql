-- fn_GetTrainingMaxParticipants(@mandator_id, @training_id, @allMandators): the seats of an event, 0 unless the mandator
-- may use it (fn_IsTrainingOfMandator): with @allMandators = 1 all of them (maxParticipants), else those of the
-- mandator's units (its root unit, whose id is the mandator's, and its organisation units)
SELECT CAST(CASE WHEN fn_IsTrainingOfMandator(@mandator_id, @training_id) = 0 THEN 0 WHEN @allMandators = 1 THEN ifnull(pt.maxParticipants, 0)
    ELSE ifnull((SELECT SUM(mo.seatCount) FROM tblTrainingsOrgUnitSeats mo LEFT JOIN tblOrganisationUnits mu ON mu.id = mo.organisationUnit_id
        WHERE mo.training_id = pt.id AND ifnull(mu.mandator_id, mo.organisationUnit_id) = @mandator_id), 0) END AS int)
FROM tblTrainings pt WHERE pt.id = @training_id
