-- sp_CreateQualificationTempVersion @id, @minTime, @minTimeYearly, @periodDurationMonths, @periodStepMonths, @periodBeginning, @saveEducationTimeFromTransitionalYear, @referenceKey, @version (in/out): a temporary version of the qualification row (in tblQualifications_temp until sp_CommitVersion)
SELECT (SELECT ifnull(MAX(version), 0) + 1 FROM (SELECT version FROM tblQualifications WHERE id = @id
    UNION ALL SELECT version FROM tblQualifications_temp WHERE id = @id COLLATE NOCASE)) AS [@version];
INSERT INTO tblQualifications_temp (id, version, minTime, minTimeYearly, periodDurationMonths, periodStepMonths, periodBeginning, saveEducationTimeFromTransitionalYear, referenceKey)
VALUES (@id, @version, ifnull(@minTime, 0), ifnull(@minTimeYearly, 0), ifnull(@periodDurationMonths, 0), ifnull(@periodStepMonths, 0), ifnull(@periodBeginning, 0), ifnull(@saveEducationTimeFromTransitionalYear, 0), @referenceKey);
