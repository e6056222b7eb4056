-- sp_GetAnnotations @mandator_id, @object_id, @annotation_id, @annotationType_id: the annotations (of the mandator,
-- applied to the object, this one, of this type; each filter only when given).
SELECT a.id, a.mandator_id, a.title, a.description, a.annotationType_id, a.file_id, a.node_id, a.created,
       a.createdBy_user_id, a.modified, a.modifiedBy_user_id
FROM tblAnnotations a
WHERE (@mandator_id IS NULL OR a.mandator_id = @mandator_id)
  AND (@object_id IS NULL OR EXISTS (SELECT 1 FROM tblObjectsAnnotations oa WHERE oa.annotation_id = a.id AND oa.object_id = @object_id))
  AND (@annotation_id IS NULL OR a.id = @annotation_id)
  AND (@annotationType_id IS NULL OR a.annotationType_id = @annotationType_id)
ORDER BY a.created;
