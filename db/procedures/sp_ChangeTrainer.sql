-- sp_ChangeTrainer @id, @lastName, @firstName, @telephoneNumber, @email, @company, @street, @zip, @city, @fee, @description, @contactPersonID, @isQualifiedTrainer: changes a trainer's data
UPDATE tblTrainers SET lastName = @lastName, firstName = @firstName, telephoneNumber = @telephoneNumber, email = @email,
    company = @company, street = @street, zip = @zip, city = @city, fee = @fee, description = @description,
    contactPersonID = @contactPersonID, isQualifiedTrainer = ifnull(@isQualifiedTrainer, 0)
WHERE id = @id;
