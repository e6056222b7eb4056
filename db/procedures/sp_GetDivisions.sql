-- sp_GetDivisions @mandator_id: the divisions the users (not deleted) of the mandator (of all mandators when NULL) work
-- in (division), each once, in order.
SELECT DISTINCT division
FROM tableUsers
WHERE deleted = 0 AND ifnull(division, '') <> '' AND (@mandator_id IS NULL OR mandator_id = @mandator_id)
ORDER BY division;
