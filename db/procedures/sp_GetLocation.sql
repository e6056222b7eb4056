-- sp_GetLocation @location_id: a meeting point or other location (type 1 / 2) with its address
SELECT l.id, l.id AS location_id, l.mandator_id, l.type, l.title, l.description, l.address_id, a.streetname, a.zipcode, a.town, a.country, l.sortOrder
FROM tblLocations l LEFT JOIN tblAddresses a ON a.id = l.address_id
WHERE l.id = @location_id AND l.isDeleted = 0;
