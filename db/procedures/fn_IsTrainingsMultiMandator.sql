-- fn_IsTrainingsMultiMandator(@mandator_id): 1 if the mandator's trainings are multi-mandator (setting Trainings.MultiMandator of the mandator, else of the default mandator, as Mandator.TrainingsMultiMandator reads it), else 0
SELECT CASE WHEN lower(ifnull((SELECT s.settingValue FROM tblMandatorSettings s WHERE s.mandator_id = @mandator_id AND s.settingKey = 'Trainings.MultiMandator'),
                              (SELECT s.settingValue FROM tblMandatorSettings s JOIN tableMandators d ON d.id = s.mandator_id
                               WHERE d.name = 'default' AND s.settingKey = 'Trainings.MultiMandator'))) = 'true' THEN 1 ELSE 0 END
