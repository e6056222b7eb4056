-- sp_ApplyAnnotationToObject @annotation_id, @object_id: applies the annotation to the object (once).
INSERT INTO tblObjectsAnnotations (annotation_id, object_id)
SELECT @annotation_id, @object_id
WHERE NOT EXISTS (SELECT 1 FROM tblObjectsAnnotations WHERE annotation_id = @annotation_id AND object_id = @object_id);

SELECT 0 AS [@RETURN_VALUE];
