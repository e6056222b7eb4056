-- sp_CreateMailTemplateVariant @id OUTPUT, @mandator_id, @parent_id, @variantType, @codekeySuffix, @current_user_id: a variant of the mandator’s mail template @parent_id (code key: the parent’s and the suffix), with the parent’s recipients and texts; 1 when there is no such parent
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblMailTemplates WHERE id = @parent_id AND mandator_id = @mandator_id) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
SELECT newid() AS [@id];
INSERT INTO tblMailTemplates (id, mandator_id, codekey, parentCodekey, variant_id, variantType, isSysMessage, category_id, activated,
    supportsRecipientAssignment, isMessageForEffectedUser, currentUserReceive, effectedUserReceive, specificUsersReceive,
    specificUsersGroup_id, notificationMailAddressesReceive, notificationMailAddresses, roleReceive, role_id, organisationRolesReceive,
    targetGroupManagersReceive, usersByItemReceive, usersBySelfRegistrationLinkReceive, trainingNotificationAddressesReceive,
    documentNotificationAddressesReceive, trainersReceive, trainerBossesReceive, trainingOrganizerReceive, trainingLocation, hotelReceive,
    organisationUnitManagersReceive, organisationUnitDelegatesReceive, groupMailboxReceive, senderType, signatureType,
    messageSensitivityHeader, created, createdBy)
SELECT @id, mandator_id, codekey || '.' || ifnull(@codekeySuffix, 'Variant'), codekey, newid(), @variantType, isSysMessage, category_id, activated,
    supportsRecipientAssignment, isMessageForEffectedUser, currentUserReceive, effectedUserReceive, specificUsersReceive,
    specificUsersGroup_id, notificationMailAddressesReceive, notificationMailAddresses, roleReceive, role_id, organisationRolesReceive,
    targetGroupManagersReceive, usersByItemReceive, usersBySelfRegistrationLinkReceive, trainingNotificationAddressesReceive,
    documentNotificationAddressesReceive, trainersReceive, trainerBossesReceive, trainingOrganizerReceive, trainingLocation, hotelReceive,
    organisationUnitManagersReceive, organisationUnitDelegatesReceive, groupMailboxReceive, senderType, signatureType,
    messageSensitivityHeader, getdate(), @current_user_id
FROM tblMailTemplates WHERE id = @parent_id AND @RETURN_VALUE = 0;
INSERT INTO tblMailTemplateContents (mandator_id, codekey, language_id, subject, body, modified, modifiedBy)
SELECT c.mandator_id, t.codekey, c.language_id, c.subject, c.body, getdate(), @current_user_id
FROM tblMailTemplates t JOIN tblMailTemplates p ON p.id = @parent_id
JOIN tblMailTemplateContents c ON c.mandator_id = p.mandator_id AND c.codekey = p.codekey
WHERE t.id = @id;
