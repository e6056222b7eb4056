-- fn_GetOrganisationUnitsForTrainingActions(@mandator_id, @multiMandatorMode, @user_id, @training_id): the ids of the
-- organisation units a user may book the training event's participants for (training actions): units of the mandator
-- (with @multiMandatorMode 1 also of each mandator the event's training title is offered to), all of them when his role
-- has the function FcnIsOrganizerForAllOrgUnits (262), else those he is manager or delegate of and the units below
-- them.
SELECT m.id FROM fn_GetManagedOrganisationUnits(@user_id, NULL,
    (SELECT COUNT(*) FROM tableUsers u JOIN tblRolesFunctions rf ON rf.mandator_id = u.mandator_id AND rf.role_id = u.securityId
     WHERE u.intUserCn = @user_id AND rf.function_id = 262)) m
JOIN tblOrganisationUnits ou ON ou.id = m.id
WHERE ou.mandator_id = @mandator_id
   OR (@multiMandatorMode = 1 AND ou.mandator_id IN (
       SELECT tm.mandator_id FROM tblTrainings t JOIN tblTrainingTitlesMandators tm ON tm.trainingTitle_id = t.trainingTitle_id
       WHERE t.id = @training_id))
