-- sp_DeleteTrainingAgendaDayEntry @id, @current_user_id: deletes an agenda entry; its agenda day is marked as changed by @current_user_id
UPDATE tblTrainingAgendaDays SET changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = (SELECT agendaDay_id FROM tblTrainingAgendaDayEntries WHERE id = @id);
DELETE FROM tblTrainingAgendaDayEntries WHERE id = @id;
