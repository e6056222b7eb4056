-- sp_DeleteTrainingAgendaDay @id, @current_user_id: deletes an agenda day with its entries
DELETE FROM tblTrainingAgendaDayEntries WHERE agendaDay_id = @id;
DELETE FROM tblTrainingAgendaDays WHERE id = @id;
