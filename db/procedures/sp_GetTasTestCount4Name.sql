-- sp_GetTasTestCount4Name @mandator_id, @excluded_id, @internalName, @count OUTPUT: how many other tests of the mandator
-- (not @excluded_id, not deleted) carry the TAS internal name
SELECT CAST(count(*) AS int) AS [@count]
FROM tblTasTests t
JOIN vItemsCurrent i ON i.id = t.id
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL AND t.internalName = @internalName
  AND (@excluded_id IS NULL OR t.id <> @excluded_id);
