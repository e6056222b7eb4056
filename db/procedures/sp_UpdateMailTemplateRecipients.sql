-- sp_UpdateMailTemplateRecipients @mandator_id, @codekey, @currentUserReceive, @effectedUserReceive, @specificUsersReceive, @specificUsersGroup_id, @notificationMailAddressesReceive, @notificationMailAddresses, @roleReceive, @role_id, @targetGroupManagersReceive, @usersByItemReceive, @usersBySelfRegistrationLinkReceive, @trainingNotificationAddressesReceive, @documentNotificationAddressesReceive, @trainersReceive, @trainerBossesReceive, @trainingOrganizerReceive, @trainingLocation, @hotelReceive, @organisationRolesReceive, @organisationUnitManagersReceive, @organisationUnitDelegatesReceive, @senderType, @signatureType, @groupMailboxReceive: saves who receives the mails of the mandator’s template and how (the template of that code key is added to the mandator when it has none yet)
INSERT INTO tblMailTemplates (id, mandator_id, codekey, created)
SELECT newid(), @mandator_id, @codekey, getdate()
WHERE NOT EXISTS (SELECT 1 FROM tblMailTemplates WHERE mandator_id = @mandator_id AND codekey = @codekey);
UPDATE tblMailTemplates SET currentUserReceive = @currentUserReceive, effectedUserReceive = @effectedUserReceive,
    specificUsersReceive = @specificUsersReceive, specificUsersGroup_id = @specificUsersGroup_id,
    notificationMailAddressesReceive = @notificationMailAddressesReceive, notificationMailAddresses = @notificationMailAddresses,
    roleReceive = @roleReceive, role_id = @role_id, targetGroupManagersReceive = @targetGroupManagersReceive,
    usersByItemReceive = @usersByItemReceive, usersBySelfRegistrationLinkReceive = @usersBySelfRegistrationLinkReceive,
    trainingNotificationAddressesReceive = @trainingNotificationAddressesReceive,
    documentNotificationAddressesReceive = @documentNotificationAddressesReceive, trainersReceive = @trainersReceive,
    trainerBossesReceive = @trainerBossesReceive, trainingOrganizerReceive = @trainingOrganizerReceive,
    trainingLocation = @trainingLocation, hotelReceive = @hotelReceive, organisationRolesReceive = @organisationRolesReceive,
    organisationUnitManagersReceive = @organisationUnitManagersReceive,
    organisationUnitDelegatesReceive = @organisationUnitDelegatesReceive, senderType = @senderType,
    signatureType = @signatureType, groupMailboxReceive = @groupMailboxReceive, modified = getdate()
WHERE mandator_id = @mandator_id AND codekey = @codekey;
