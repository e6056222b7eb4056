-- sp_SaveQualification @id, @mandator_id, @language_id, @title, @titleForLearners, @description, @minTime, @minTimeYearly, @periodDurationMonths, @periodStepMonths, @periodBeginning, @saveEducationTimeFromTransitionalYear, @referenceKey, @current_user_id: creates the qualification (no @id: object and qualification row, version 1) or changes its current rows; returns its id. The texts are kept in the object (one language: the object row holds one title/description, no texts per language, so @language_id names the language they are written in and has nothing to pick or store).
SELECT ifnull(@id, newid()) AS [@qualification_id];
INSERT INTO tblObjects (id, version, mandator_id, objectType, title, titleForLearners, description, created, createdBy_user_id, modified, modifiedBy_user_id)
SELECT @qualification_id, 1, @mandator_id, 1, @title, @titleForLearners, @description, getdate(), @current_user_id, getdate(), @current_user_id
WHERE NOT EXISTS (SELECT 1 FROM tblObjects WHERE id = @qualification_id);
UPDATE tblObjects SET title = @title, titleForLearners = @titleForLearners, description = @description, modified = getdate(), modifiedBy_user_id = @current_user_id
WHERE @id IS NOT NULL AND id = @id AND mandator_id = @mandator_id
  AND isTempVersion = 0 AND version = (SELECT MAX(x.version) FROM tblObjects x WHERE x.id = @id AND x.isTempVersion = 0);
INSERT INTO tblQualifications (id, version, minTime, minTimeYearly, periodDurationMonths, periodStepMonths, periodBeginning, saveEducationTimeFromTransitionalYear, referenceKey)
SELECT @qualification_id, 1, ifnull(@minTime, 0), ifnull(@minTimeYearly, 0), ifnull(@periodDurationMonths, 0), ifnull(@periodStepMonths, 0), ifnull(@periodBeginning, 0), ifnull(@saveEducationTimeFromTransitionalYear, 0), @referenceKey
WHERE NOT EXISTS (SELECT 1 FROM tblQualifications WHERE id = @qualification_id);
UPDATE tblQualifications SET minTime = ifnull(@minTime, 0), minTimeYearly = ifnull(@minTimeYearly, 0), periodDurationMonths = ifnull(@periodDurationMonths, 0),
    periodStepMonths = ifnull(@periodStepMonths, 0), periodBeginning = ifnull(@periodBeginning, 0),
    saveEducationTimeFromTransitionalYear = ifnull(@saveEducationTimeFromTransitionalYear, 0), referenceKey = @referenceKey
WHERE @id IS NOT NULL AND id = @id
  AND version = (SELECT MAX(x.version) FROM tblQualifications x WHERE x.id = @id);
SELECT q.id FROM tblQualifications q JOIN tblObjects o ON o.id = q.id AND o.mandator_id = @mandator_id AND o.isTempVersion = 0
WHERE q.id = @qualification_id
ORDER BY q.version DESC LIMIT 1;
