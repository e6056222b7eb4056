-- sp_ApplyMandatorsToTrainingTitle @trainingTitle_id, @mandator_id_list: gives a title to the mandators of the list ("'{id}', '{id}'", as BOTraining builds it)
INSERT OR IGNORE INTO tblTrainingTitlesMandators (trainingTitle_id, mandator_id)
SELECT @trainingTitle_id, m.id FROM tableMandators m WHERE instr(lower(@mandator_id_list), '{' || lower(m.id) || '}') > 0;
