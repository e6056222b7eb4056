-- sp_SaveAddress @address_id OUTPUT, @title, @country, @zipcode, @town, @streetname, @streetnumber, @latitude, @longitude:
-- saves the address (a new one when @address_id is NULL; its id is given back).
SELECT lower(ifnull(@address_id, newid())) AS [@address_id];

INSERT OR REPLACE INTO tblAddresses (id, title, country, zipcode, town, streetname, streetnumber, latitude, longitude)
VALUES (@address_id, @title, @country, @zipcode, @town, @streetname, @streetnumber, @latitude, @longitude);

SELECT 0 AS [@RETURN_VALUE];
