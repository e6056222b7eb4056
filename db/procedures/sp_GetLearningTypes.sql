-- sp_GetLearningTypes: the learning types (id, name, codekey of their resource text).
SELECT id, name, codekey FROM tblLearningTypes ORDER BY id;
