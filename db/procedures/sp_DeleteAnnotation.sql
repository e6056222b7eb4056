-- sp_DeleteAnnotation @annotation_id: deletes the annotation and its applications to objects.
DELETE FROM tblObjectsAnnotations WHERE annotation_id = @annotation_id;
DELETE FROM tblAnnotations WHERE id = @annotation_id;

SELECT 0 AS [@RETURN_VALUE];
