-- sp_SaveAnnotation @current_user_id, @mandator_id, @annotation_id, @title, @description, @annotationType_id, @file_id, @node_id: creates or changes an annotation (a note or a file) of the mandator
UPDATE tblAnnotations SET title = @title, description = @description, annotationType_id = @annotationType_id, file_id = @file_id,
    node_id = @node_id, modified = getdate(), modifiedBy_user_id = @current_user_id
WHERE id = @annotation_id;
INSERT INTO tblAnnotations (id, mandator_id, title, description, annotationType_id, file_id, node_id, created, createdBy_user_id)
SELECT @annotation_id, @mandator_id, @title, @description, @annotationType_id, @file_id, @node_id, getdate(), @current_user_id
WHERE NOT EXISTS (SELECT 1 FROM tblAnnotations WHERE id = @annotation_id);
