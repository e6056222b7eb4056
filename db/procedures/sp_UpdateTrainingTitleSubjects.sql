-- sp_UpdateTrainingTitleSubjects @trainingTitleId, @subjectIds, @newMainVersion OUTPUT: sets the subjects of a title (unversioned: no new main version, newMainVersion NULL)
DELETE FROM tblTrainingTitlesSubjects WHERE trainingTitle_id = @trainingTitleId AND subject_id NOT IN (SELECT id FROM @subjectIds);
INSERT OR IGNORE INTO tblTrainingTitlesSubjects (trainingTitle_id, subject_id) SELECT @trainingTitleId, id FROM @subjectIds;
SELECT NULL AS [@newMainVersion];
