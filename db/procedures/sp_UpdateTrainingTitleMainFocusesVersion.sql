-- sp_UpdateTrainingTitleMainFocusesVersion @trainingTitle_id: notes the change of a title's main focuses (the main focus set is kept unversioned)
UPDATE tblTrainingTitles SET changed = getdate() WHERE id = @trainingTitle_id;
