-- sp_RemoveMainFocusesFromTrainingTitle @trainingTitle_id, @mainFocus_ids: takes main focuses from a title
DELETE FROM tblTrainingTitlesMainFocuses WHERE trainingTitle_id = @trainingTitle_id AND mainFocus_id IN (SELECT id FROM @mainFocus_ids);
