-- sp_GetItemData @item_id, @version, @user_id, @session_id: the item row (its given version, else the current one) with
-- the data of its item type, the names of its creator and of the creator of the version and whether it is assigned to
-- @user_id, and (sessionStatus) the status the session @session_id last set for @user_id in the item (NULL without a
-- session); return status 1 if there is none.
SELECT i.id, i.version, i.mainVersion, i.mandator_id, i.itemType_id, t.name AS itemTypeName, i.isExternal, i.language_id,
       i.learningType_id, i.learningContent, i.certificate_id, t.isExpirable AS itemTypeIsExpirable,
       i.isAvailableForLearners, i.isVisibleInEducationCard, i.title,
       ifnull(i.titleForLearners, i.title) AS titleForLearners, i.titleForLearners AS titleForLearnersAdmin,
       i.tag, i.tag2, i.description, i.educationTime, i.canRescore, i.canRescoreAfterExpiration,
       i.hasEducationTimePrecondition, i.firstReminderVariantTemplate_id, i.secondReminderVariantTemplate_id,
       i.expirationReminderVariantTemplate_id, i.beginReminderVariantTemplate_id, i.overrideInitialMonths,
       i.overrideSpanMonths, i.overrideAlertSpanMonths, i.override2ndAlertSpanWeeks, i.requalificationPeriodType,
       i.newCreditPointsSpanMonths, i.created, i.createdBy_user_id,
       trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy,
       i.versionCreated, i.versionCreatedBy_user_id AS versionCreatedByUserId,
       trim(ifnull(vu.firstname, '') || ' ' || ifnull(vu.lastname, '')) AS versionCreatedBy,
       i.owner_id AS OwnerId, i.rightGlobal AS RightGlobal, i.isReadonly, i.isLinkGenerated, i.isInfoLinkGenerated,
       i.image_file_id, i.trainerInfo, i.isRateable, i.showRatingFromOthers, i.ratingReminderWeeks,
       i.isAvailableForEduCatalog, i.isRestrictedByTargetGroup, i.costs, i.cancellationPolicy, i.requirements,
       i.contact_id, i.isPermissionRequired, i.maximumParticipants, i.deleteAfterYears, i.certificationType,
       i.certYearlyInterval, i.certYearlyStartYear, i.managerFirstReminderNotificationVariant_id,
       i.managerFirstReminderNotificationRecipients, i.managerSecondReminderNotificationVariant_id,
       i.managerSecondReminderNotificationRecipients, i.contentOwner, i.infoUrl, i.deleted, i.deletedBy_user_id,
       CAST(EXISTS (SELECT 1 FROM tblUserItemAssignments a WHERE a.item_id = i.id AND a.user_id = @user_id) AS bit) AS isAssignedToUser,
       (SELECT h.status FROM tblStatusUserItemHistory h WHERE h.item_id = i.id AND h.user_id = @user_id AND h.session_id = @session_id
        ORDER BY h.startDate DESC LIMIT 1) AS sessionStatus
FROM tblItems i
JOIN tblItemTypes t ON t.id = i.itemType_id
LEFT JOIN v_Users cu ON cu.intUserCn = i.createdBy_user_id
LEFT JOIN v_Users vu ON vu.intUserCn = i.versionCreatedBy_user_id
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);

SELECT CASE WHEN EXISTS (SELECT 1 FROM tblItems WHERE id = @item_id AND (@version IS NULL OR version = @version))
            THEN 0 ELSE 1 END AS [@RETURN_VALUE];
