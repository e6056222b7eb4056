-- fn_GetTrainingOrganizerId(@training_id): the organisation unit that organizes an event (its organizer_id); NULL: none
SELECT ot.organizer_id FROM tblTrainings ot WHERE ot.id = @training_id
