-- sp_GetUserTopicAreasKeysForCurriculum @user_id: the ids of the curriculum topic areas of the user (those holding
-- curriculum education offers he has; fn_GetUserCurriculumTopicAreas).
SELECT id FROM dbo.fn_GetUserCurriculumTopicAreas(@user_id, NULL);
