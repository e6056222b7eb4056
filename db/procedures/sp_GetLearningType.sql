-- sp_GetLearningType @id: the learning type (id, name, codekey of its resource text).
SELECT id, name, codekey FROM tblLearningTypes WHERE id = @id;
