-- sp_SetQualificationCodeKey @id, @referenceKey: the qualification's reference (code) key, in its current row (the
-- caller checks first that no other qualification has it). Return 1: no such qualification.
UPDATE tblQualifications SET referenceKey = @referenceKey
WHERE id = @id AND version = (SELECT MAX(x.version) FROM tblQualifications x WHERE x.id = @id);
SELECT CASE WHEN changes() = 0 THEN 1 ELSE 0 END AS [@RETURN_VALUE];
