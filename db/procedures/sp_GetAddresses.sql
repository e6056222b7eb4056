-- sp_GetAddresses @id: the address @id.
SELECT id, title, country, zipcode, town, streetname, streetnumber, latitude, longitude
FROM tblAddresses
WHERE id = @id;
