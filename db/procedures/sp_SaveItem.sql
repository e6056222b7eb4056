-- sp_SaveItem @id (in/out), @mandator_id, @current_user_id, @version (the main version), and the item's columns:
-- creates the item (no @id, or an id not yet saved: version 1) or changes its current row; @id receives its id. A
-- training event's item gives the event its seats (@maximumParticipants).
SELECT CASE WHEN @id IS NULL OR NOT EXISTS (SELECT 1 FROM tblItems WHERE id = @id) THEN 1 ELSE 0 END AS [@isNew];
SELECT lower(ifnull(@id, newid())) AS [@id];

INSERT INTO tblItems (id, version, isTempVersion, mainVersion, mandator_id, itemType_id, isExternal, language_id,
    learningType_id, learningContent, certificate_id, isAvailableForLearners, isVisibleInEducationCard, title,
    titleForLearners, tag, tag2, description, educationTime, canRescore, canRescoreAfterExpiration, overrideInitialMonths,
    overrideSpanMonths, overrideAlertSpanMonths, override2ndAlertSpanWeeks, requalificationPeriodType,
    newCreditPointsSpanMonths, owner_id, rightGlobal, isReadonly, isLinkGenerated, isInfoLinkGenerated, image_file_id,
    trainerInfo, isRateable, showRatingFromOthers, ratingReminderWeeks, isAvailableForEduCatalog,
    isRestrictedByTargetGroup, costs, cancellationPolicy, requirements, maximumParticipants, contact_id, certificationType,
    certYearlyInterval, certYearlyStartYear, deleteAfterYears, created, createdBy_user_id, versionCreated,
    versionCreatedBy_user_id)
SELECT @id, 1, 0, @version, @mandator_id, @itemType_id, ifnull(@isExternal, 0), @language_id,
    @learningType_id, @learningContent, nullif(@certificate_id, '00000000-0000-0000-0000-000000000000'),
    ifnull(@isAvailableForLearners, 1), ifnull(@isVisibleInEducationCard, 1), @title,
    @titleForLearners, @tag, @tag2, @description, ifnull(@educationTime, 0), ifnull(@canRescore, 0),
    ifnull(@canRescoreAfterExpiration, 0), @overrideInitialMonths,
    @overrideSpanMonths, @overrideAlertSpanMonths, @override2ndAlertSpanWeeks, @requalificationPeriodType,
    @newCreditPointsSpanMonths, ifnull(@owner_id, @current_user_id), ifnull(@globalRight, 2), ifnull(@isReadonly, 0),
    ifnull(@isLinkGenerated, 0), ifnull(@isInfoLinkGenerated, 0), @image_file_id,
    @trainerInfo, ifnull(@isRateable, 0), ifnull(@showRatingFromOthers, 0), @ratingReminderWeeks,
    ifnull(@isAvailableForEduCatalog, 0), ifnull(@isRestrictedByTargetGroup, 0), @costs, @cancellationPolicy,
    @requirements, @maximumParticipants, @contact_id, nullif(@certificationType, 0), @certYearlyInterval, @certYearlyStartYear,
    @deleteAfterYears, getdate(), @current_user_id, getdate(), @current_user_id
WHERE @isNew = 1;

UPDATE tblItems SET
    mainVersion = ifnull(@version, mainVersion), itemType_id = @itemType_id, isExternal = ifnull(@isExternal, 0),
    language_id = @language_id, learningType_id = @learningType_id, learningContent = @learningContent,
    certificate_id = nullif(@certificate_id, '00000000-0000-0000-0000-000000000000'),
    isAvailableForLearners = ifnull(@isAvailableForLearners, 1), isVisibleInEducationCard = ifnull(@isVisibleInEducationCard, 1),
    title = @title, titleForLearners = @titleForLearners, tag = @tag, tag2 = @tag2, description = @description,
    educationTime = ifnull(@educationTime, 0), canRescore = ifnull(@canRescore, 0),
    canRescoreAfterExpiration = ifnull(@canRescoreAfterExpiration, 0), overrideInitialMonths = @overrideInitialMonths,
    overrideSpanMonths = @overrideSpanMonths, overrideAlertSpanMonths = @overrideAlertSpanMonths,
    override2ndAlertSpanWeeks = @override2ndAlertSpanWeeks, requalificationPeriodType = @requalificationPeriodType,
    newCreditPointsSpanMonths = @newCreditPointsSpanMonths, owner_id = ifnull(@owner_id, owner_id),
    rightGlobal = ifnull(@globalRight, rightGlobal), isReadonly = ifnull(@isReadonly, 0),
    isLinkGenerated = ifnull(@isLinkGenerated, 0), isInfoLinkGenerated = ifnull(@isInfoLinkGenerated, 0),
    image_file_id = @image_file_id, trainerInfo = @trainerInfo, isRateable = ifnull(@isRateable, 0),
    showRatingFromOthers = ifnull(@showRatingFromOthers, 0), ratingReminderWeeks = @ratingReminderWeeks,
    isAvailableForEduCatalog = ifnull(@isAvailableForEduCatalog, 0),
    isRestrictedByTargetGroup = ifnull(@isRestrictedByTargetGroup, 0), costs = @costs,
    cancellationPolicy = @cancellationPolicy, requirements = @requirements, maximumParticipants = @maximumParticipants, contact_id = @contact_id,
    certificationType = nullif(@certificationType, 0), certYearlyInterval = @certYearlyInterval,
    certYearlyStartYear = @certYearlyStartYear, deleteAfterYears = @deleteAfterYears,
    versionCreated = getdate(), versionCreatedBy_user_id = @current_user_id
WHERE @isNew = 0 AND id = @id AND isTempVersion = 0
  AND version = (SELECT MAX(version) FROM tblItems WHERE id = @id AND isTempVersion = 0);

UPDATE tblTrainings SET maxParticipants = @maximumParticipants WHERE id = @id;

SELECT 0 AS [@RETURN_VALUE];
