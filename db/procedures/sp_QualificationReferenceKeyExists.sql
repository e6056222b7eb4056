-- sp_QualificationReferenceKeyExists @mandator_id, @referenceKey, @qualification_id: the mandator's other qualifications (not @qualification_id) that have the reference key
SELECT DISTINCT q.id
FROM tblQualifications q
JOIN tblObjects o ON o.id = q.id AND o.mandator_id = @mandator_id AND o.deleted IS NULL AND o.isTempVersion = 0
WHERE q.referenceKey = @referenceKey AND (@qualification_id IS NULL OR q.id <> @qualification_id);
