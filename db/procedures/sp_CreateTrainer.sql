-- sp_CreateTrainer @mandatorId, @multiMandator, @userId, @lastName, @firstName, @telephoneNumber, @email, @company, @street, @zip, @city, @fee, @description, @contactPersonID, @isQualifiedTrainer, @trainerTeamsLinkFeatureEnabled, @trainerId OUTPUT: creates a trainer (an internal one names the user @userId); return status 2 and no trainer when the user is a trainer already
SELECT 2 AS [@RETURN_VALUE] WHERE @userId IS NOT NULL AND EXISTS (SELECT 1 FROM tblTrainers WHERE user_id = @userId AND isDeleted = 0);
SELECT newid() AS [@trainerId] WHERE ifnull(@RETURN_VALUE, 0) = 0;
INSERT INTO tblTrainers (id, mandator_id, multiMandator, user_id, lastName, firstName, telephoneNumber, email, company, street, zip,
    city, fee, description, contactPersonID, isQualifiedTrainer)
SELECT @trainerId, @mandatorId, ifnull(@multiMandator, 0), @userId, @lastName, @firstName, @telephoneNumber, @email, @company, @street, @zip,
    @city, @fee, @description, @contactPersonID, ifnull(@isQualifiedTrainer, 0)
WHERE @trainerId IS NOT NULL;
