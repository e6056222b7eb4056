-- sp_ApplyContactPersonToTraining @training_id, @user_id: adds a contact person to an event
INSERT OR IGNORE INTO tblTrainingsContactPersons (training_id, user_id) VALUES (@training_id, @user_id);
