-- sp_ApplyMainFocusesToTrainingTitle @trainingTitle_id, @mainFocus_ids: adds main focuses to a title
INSERT OR IGNORE INTO tblTrainingTitlesMainFocuses (trainingTitle_id, mainFocus_id) SELECT @trainingTitle_id, id FROM @mainFocus_ids;
