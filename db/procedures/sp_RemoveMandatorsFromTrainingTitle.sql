-- sp_RemoveMandatorsFromTrainingTitle @trainingTitle_id, @mandator_id: takes a title from a mandator
DELETE FROM tblTrainingTitlesMandators WHERE trainingTitle_id = @trainingTitle_id AND mandator_id = @mandator_id;
