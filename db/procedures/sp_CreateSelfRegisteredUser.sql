-- sp_CreateSelfRegisteredUser @mandator_id, @selfRegistrationLink_id, @login, @password, @title, @firstname, @lastname,
-- @streetname, @streetnumber, @zipcode, @town, @company, @department, @agency, @phone, @email, @externalId: registers a user
-- through an active self-registration link of the mandator (status registered). Result: the new id (no row, return
-- status 1, when the link is not active or not the mandator's).
SELECT lower(newid()) AS [@newId];

INSERT INTO tblSelfRegisteredUsers (id, mandator_id, selfRegistrationLink_id, login, password, title, firstname, lastname,
    streetname, streetnumber, zipcode, town, company, department, agency, phone, email, registernumber, status, created)
SELECT @newId, @mandator_id, lower(@selfRegistrationLink_id), @login, @password, @title, @firstname, @lastname,
    @streetname, @streetnumber, @zipcode, @town, @company, @department, @agency, @phone, @email, @externalId, 0, getdate()
WHERE EXISTS (SELECT 1 FROM tblSelfRegistrationLinks l
              WHERE l.id = @selfRegistrationLink_id AND l.mandator_id = @mandator_id AND l.isActive = 1 AND l.deleted = 0);

SELECT id FROM tblSelfRegisteredUsers WHERE id = @newId;

SELECT CASE WHEN EXISTS (SELECT 1 FROM tblSelfRegisteredUsers WHERE id = @newId) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
