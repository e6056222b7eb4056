-- sp_DeleteTrainingAgendaDay @id, @current_user_id: deletes an agenda day with its entries; the event is marked as changed by @current_user_id
UPDATE tblTrainings SET changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = (SELECT training_id FROM tblTrainingAgendaDays WHERE id = @id);
DELETE FROM tblTrainingAgendaDayEntries WHERE agendaDay_id = @id;
DELETE FROM tblTrainingAgendaDays WHERE id = @id;
