-- fn_IsTrainingOfMandator(@mandator_id, @training_id): 1 when the mandator may use the event (its own, of a title shared
-- with it, or its trainings are multi-mandator: fn_IsTrainingsMultiMandator), else 0
SELECT CASE WHEN fn_IsTrainingsMultiMandator(@mandator_id) = 1 OR EXISTS (SELECT 1 FROM tblTrainings mt WHERE mt.id = @training_id
        AND (mt.mandator_id = @mandator_id OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators mm
            WHERE mm.trainingTitle_id = mt.trainingTitle_id AND mm.mandator_id = @mandator_id))) THEN 1 ELSE 0 END
