-- sp_CreateTrainer @mandatorId, @multiMandator, @userId, @lastName, @firstName, @telephoneNumber, @email, @company, @street, @zip, @city, @fee, @description, @contactPersonID, @isQualifiedTrainer, @trainerTeamsLinkFeatureEnabled, @trainerId OUTPUT: creates a trainer (an internal one names the user @userId)
SELECT newid() AS [@trainerId];
INSERT INTO tblTrainers (id, mandator_id, multiMandator, user_id, lastName, firstName, telephoneNumber, email, company, street, zip,
    city, fee, description, contactPersonID, isQualifiedTrainer)
VALUES (@trainerId, @mandatorId, ifnull(@multiMandator, 0), @userId, @lastName, @firstName, @telephoneNumber, @email, @company, @street, @zip,
    @city, @fee, @description, @contactPersonID, ifnull(@isQualifiedTrainer, 0));
