-- sp_GetFeedbackSessions @mandator_id, @training_id, @title_id, @trainer_id, @department, @startDate, @endDate: the finished feedbacks of participants (events of the mandator, only of the event, of the title, of events the trainer trains, of titles of the department,
-- finished in the period; each NULL: any), with the event, its title and the trainer the feedback is about (trainerName), the latest first
SELECT f.training_id, f.user_id, f.trainer_id, f.finished, f.score, t.trainingTitle_id, i.title, ti.title AS trainingTitle, tt.department, t.startDate, t.endDate,
    u.descUserCn AS logon, u.firstname, u.lastname,
    trim(ifnull(tu.firstname, tr.firstName) || ' ' || ifnull(tu.lastname, tr.lastName)) AS trainerName
FROM tblTrainingFeedback f JOIN tblTrainings t ON t.id = f.training_id
LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id LEFT JOIN vItemsCurrent i ON i.id = t.id LEFT JOIN vItemsCurrent ti ON ti.id = t.trainingTitle_id
LEFT JOIN tableUsers u ON u.intUserCn = f.user_id
LEFT JOIN tblTrainers tr ON tr.id = f.trainer_id LEFT JOIN v_Users tu ON tu.intUserCn = tr.user_id
WHERE f.finished IS NOT NULL
    AND (@mandator_id IS NULL OR t.mandator_id = @mandator_id)
    AND (@training_id IS NULL OR t.id = @training_id)
    AND (@title_id IS NULL OR t.trainingTitle_id = @title_id)
    AND (@trainer_id IS NULL OR f.trainer_id = @trainer_id OR EXISTS (SELECT 1 FROM tblTrainingsTrainers x WHERE x.training_id = t.id AND x.trainer_id = @trainer_id))
    AND (@department IS NULL OR tt.department = @department)
    AND (@startDate IS NULL OR f.finished >= @startDate)
    AND (@endDate IS NULL OR f.finished <= @endDate)
ORDER BY f.finished DESC;
