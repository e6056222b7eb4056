-- sp_SaveTrainingAgendaDay @id OUTPUT, @training_id, @isActive, @startTime, @orderId, @current_user_id: creates (id NULL) or changes an agenda day of an event
SELECT ifnull(@id, newid()) AS [@id];
INSERT OR IGNORE INTO tblTrainingAgendaDays (id, training_id) VALUES (@id, @training_id);
UPDATE tblTrainingAgendaDays SET training_id = @training_id, active = ifnull(@isActive, 1), startTime = @startTime,
    orderId = ifnull(@orderId, 0), changed = getdate(), changedBy_user_id = @current_user_id
WHERE id = @id;
