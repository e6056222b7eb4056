-- sp_GetAnnotation @annotation_id: an annotation with the name of its file and of who created and changed it
SELECT a.id, a.mandator_id, a.title, a.description, a.annotationType_id, a.file_id, ifnull(f.originalFileName, f.name) AS filename, a.node_id,
    a.created, a.createdBy_user_id, cu.firstname || ' ' || cu.lastname AS createdBy,
    a.modified, a.modifiedBy_user_id, mu.firstname || ' ' || mu.lastname AS modifiedBy
FROM tblAnnotations a
LEFT JOIN tblFiles f ON f.id = a.file_id
LEFT JOIN tableUsers cu ON cu.intUserCn = a.createdBy_user_id
LEFT JOIN tableUsers mu ON mu.intUserCn = a.modifiedBy_user_id
WHERE a.id = @annotation_id;
