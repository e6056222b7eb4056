-- sp_GetOrganisationUnitCodeKeyExists @mandator_id, @codeKey, @id: the other organisation units (not @id) of the mandator
-- that have the code key @codeKey; no row when it is free.
SELECT id, codekey, title
FROM tblOrganisationUnits
WHERE mandator_id = @mandator_id AND deleted = 0 AND codekey = @codeKey
  AND (@id IS NULL OR id <> @id);
