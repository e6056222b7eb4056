-- sp_GetExternalItem @item_id: the current external item row of the item, with its title
SELECT e.id, e.id AS item_id, i.title, e.version, e.startDate, e.endDate, e.target, e.organizer, e.courseUnits, e.location, e.externalItemCategory_id
FROM tblExternalItems e
JOIN vItemsCurrent i ON i.id = e.id
WHERE e.id = @item_id
  AND e.version = (SELECT MAX(x.version) FROM tblExternalItems x WHERE x.id = e.id);
