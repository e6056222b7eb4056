-- sp_GetTrainingTypes: the types (workflows) of training titles, id and name
SELECT id, name FROM tblTrainingTypes ORDER BY id;
