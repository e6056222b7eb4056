-- sp_CreateItemTempVersion @id, @mandator_id, @current_user_id, @version (in/out) and the item's columns: writes a
-- temporary version of the item (committed by sp_CommitVersion; the first one of a new item is version 1);
-- @version receives it.
SELECT ifnull((SELECT MAX(version) FROM tblItems WHERE id = @id), 0) + 1 AS [@version];

INSERT INTO tblItems (id, version, isTempVersion, mainVersion, mandator_id, itemType_id, isExternal, language_id,
    learningType_id, learningContent, certificate_id, isAvailableForLearners, isVisibleInEducationCard, title,
    titleForLearners, tag, tag2, description, educationTime, canRescore, canRescoreAfterExpiration,
    firstReminderVariantTemplate_id, secondReminderVariantTemplate_id, expirationReminderVariantTemplate_id,
    beginReminderVariantTemplate_id, overrideInitialMonths, overrideSpanMonths, overrideAlertSpanMonths,
    override2ndAlertSpanWeeks, requalificationPeriodType, newCreditPointsSpanMonths, owner_id, rightGlobal, isReadonly,
    isLinkGenerated, isInfoLinkGenerated, image_file_id, trainerInfo, isRateable, showRatingFromOthers,
    ratingReminderWeeks, isAvailableForEduCatalog, isRestrictedByTargetGroup, costs, cancellationPolicy, requirements,
    contact_id, isPermissionRequired, maximumParticipants, deleteAfterYears, certificationType, certYearlyInterval,
    certYearlyStartYear, managerFirstReminderNotificationVariant_id, managerFirstReminderNotificationRecipients,
    managerSecondReminderNotificationVariant_id, managerSecondReminderNotificationRecipients, contentOwner, infoUrl,
    created, createdBy_user_id, versionCreated, versionCreatedBy_user_id)
SELECT @id, @version, 1, (SELECT mainVersion FROM tblItems WHERE id = @id AND version = @version - 1),
    @mandator_id, @itemType_id, ifnull(@isExternal, 0), @language_id,
    @learningType_id, @learningContent, nullif(@certificate_id, '00000000-0000-0000-0000-000000000000'),
    ifnull(@isAvailableForLearners, 1), ifnull(@isVisibleInEducationCard, 1), @title,
    @titleForLearners, @tag, @tag2, @description, ifnull(@educationTime, 0), ifnull(@canRescore, 0),
    ifnull(@canRescoreAfterExpiration, 0), @firstReminderVariantTemplate_id, @secondReminderVariantTemplate_id,
    @expirationReminderVariantTemplate_id, @beginReminderVariantTemplate_id, @overrideInitialMonths,
    @overrideSpanMonths, @overrideAlertSpanMonths, @override2ndAlertSpanWeeks, @requalificationPeriodType,
    @newCreditPointsSpanMonths,
    ifnull(@owner_id, ifnull((SELECT owner_id FROM tblItems WHERE id = @id AND version = @version - 1), @current_user_id)),
    ifnull(@globalRight, 2), ifnull(@isReadonly, 0), ifnull(@isLinkGenerated, 0), ifnull(@isInfoLinkGenerated, 0),
    @image_file_id, @trainerInfo, ifnull(@isRateable, 0), ifnull(@showRatingFromOthers, 0), @ratingReminderWeeks,
    ifnull(@isAvailableForEduCatalog, 0), ifnull(@isRestrictedByTargetGroup, 0), @costs, @cancellationPolicy,
    @requirements, @contact_id, ifnull(@isPermissionRequired, 0), @maximumParticipants, @deleteAfterYears,
    nullif(@certificationType, 0), @certYearlyInterval, @certYearlyStartYear, @managerFirstReminderNotificationVariant_id,
    @managerFirstReminderNotificationRecipients, @managerSecondReminderNotificationVariant_id,
    @managerSecondReminderNotificationRecipients, @contentOwner, @infoUrl,
    ifnull((SELECT MIN(created) FROM tblItems WHERE id = @id), getdate()),
    ifnull((SELECT createdBy_user_id FROM tblItems WHERE id = @id AND version = 1), @current_user_id),
    getdate(), @current_user_id;

SELECT 0 AS [@RETURN_VALUE];
