-- sp_DeleteTrainingAgendaDayEntry @id, @current_user_id: deletes an agenda entry
DELETE FROM tblTrainingAgendaDayEntries WHERE id = @id;
