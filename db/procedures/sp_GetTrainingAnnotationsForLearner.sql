-- sp_GetTrainingAnnotationsForLearner @mandator_id, @training_id, @user_id: the annotations of the mandator applied to a training or its training title that a learner booked on it (booked, invited, present or participated) may see: Title, File_Id, AnnotationType_id
SELECT a.id, a.title AS Title, a.file_id AS File_Id, a.annotationType_id AS AnnotationType_id, a.description
FROM tblAnnotations a
WHERE a.mandator_id = @mandator_id
  AND EXISTS (SELECT 1 FROM tblObjectsAnnotations oa WHERE oa.annotation_id = a.id
      AND (oa.object_id = @training_id OR oa.object_id = (SELECT t.trainingTitle_id FROM tblTrainings t WHERE t.id = @training_id)))
  AND EXISTS (SELECT 1 FROM vUserTrainingLastStatus s WHERE s.training_id = @training_id AND s.user_id = @user_id
      AND s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED'))
ORDER BY a.annotationType_id, a.title;
