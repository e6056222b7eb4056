-- sp_RemoveContactPersonsFromTraining @training_id: takes all contact persons from an event
DELETE FROM tblTrainingsContactPersons WHERE training_id = @training_id;
