-- fn_IsTrainingsMultiMandator(@mandator_id): 1 if the mandator's trainings are multi-mandator (setting Trainings.MultiMandator of the mandator, else of the default mandator, as Mandator.TrainingsMultiMandator reads it), else 0
SELECT CASE WHEN lower(fn_GetMandatorSetting(@mandator_id, 'Trainings.MultiMandator')) = 'true' THEN 1 ELSE 0 END
