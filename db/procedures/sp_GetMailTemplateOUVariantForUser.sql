-- sp_GetMailTemplateOUVariantForUser @user_id, @codekey: the organisation unit variant of the template that applies to one of the organisation units of the user, else the template itself, of the user’s mandator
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
JOIN tableUsers u ON u.intUserCn = @user_id AND u.mandator_id = t.mandator_id
WHERE t.codekey = @codekey
   OR (t.parentCodekey = @codekey AND EXISTS (SELECT 1 FROM tblMailTemplateVariantOrgUnits v JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = v.organisationUnit_id
       WHERE v.variant_id = t.variant_id AND uo.user_id = @user_id))
ORDER BY CASE WHEN t.parentCodekey = @codekey THEN 0 ELSE 1 END
LIMIT 1;
