-- sp_GetDepartmentsFromTitles @mandator_id, @title_id, @trainer_id: the departments (each once, sorted) of the training titles of the mandator (NULL: all), only of the title @title_id, only of titles with an event of the trainer @trainer_id
SELECT DISTINCT tt.department
FROM tblTrainingTitles tt
WHERE tt.department IS NOT NULL AND tt.department <> ''
    AND (@mandator_id IS NULL OR tt.mandator_id = @mandator_id)
    AND (@title_id IS NULL OR tt.id = @title_id)
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblTrainingsTrainers tr ON tr.training_id = t.id
        WHERE t.trainingTitle_id = tt.id AND tr.trainer_id = @trainer_id))
ORDER BY tt.department;
