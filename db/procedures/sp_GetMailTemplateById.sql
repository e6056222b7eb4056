-- sp_GetMailTemplateById @id: a mail template by its id
SELECT t.id, t.mandator_id, t.codekey, t.parentCodekey, t.variant_id, t.variantType, t.isSysMessage, t.category_id, t.activated,
    t.supportsRecipientAssignment, t.isMessageForEffectedUser, t.currentUserReceive, t.effectedUserReceive, t.specificUsersReceive,
    t.specificUsersGroup_id, t.notificationMailAddressesReceive, t.notificationMailAddresses, t.roleReceive, t.role_id,
    t.organisationRolesReceive, t.targetGroupManagersReceive, t.usersByItemReceive, t.usersBySelfRegistrationLinkReceive,
    t.trainingNotificationAddressesReceive, t.documentNotificationAddressesReceive, t.trainersReceive, t.trainerBossesReceive,
    t.trainingOrganizerReceive, t.trainingLocation, t.hotelReceive, t.organisationUnitManagersReceive,
    t.organisationUnitDelegatesReceive, t.groupMailboxReceive, t.senderType, t.signatureType, t.messageSensitivityHeader,
    t.created, t.createdBy AS createdByUserId, cu.firstname || ' ' || cu.lastname AS createdBy,
    t.modified, t.modifiedBy AS modifiedByUserId, mu.firstname || ' ' || mu.lastname AS modifiedBy
FROM tblMailTemplates t
LEFT JOIN tableUsers cu ON cu.intUserCn = t.createdBy
LEFT JOIN tableUsers mu ON mu.intUserCn = t.modifiedBy
WHERE t.id = @id;
