-- sp_GetLocations @mandator_id, @type: the meeting points (@type 1) or other locations (@type 2) of a mandator, by sort order and title
SELECT l.id, l.id AS location_id, l.mandator_id, l.type, l.title, l.description, l.address_id, a.streetname, a.zipcode, a.town, a.country, l.sortOrder
FROM tblLocations l LEFT JOIN tblAddresses a ON a.id = l.address_id
WHERE l.mandator_id = @mandator_id AND l.type = @type AND l.isDeleted = 0
ORDER BY l.sortOrder, l.title;
