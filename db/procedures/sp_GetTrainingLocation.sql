-- sp_GetTrainingLocation @location_id: the training location, with who created and last changed it
SELECT l.id, l.id AS location_id, l.mandator_id, l.title, l.titleForLearners, l.lockbox, l.phoneNumber, l.faxNumber, l.email, l.homepage,
    l.contactPerson, l.info, l.comment, l.timeToCancel, l.status, l.sortOrder, l.address_id, l.address_id AS addressId, l.parkingAddress_id,
    l.parkingAddress_id AS parkingAddressId, l.created, l.createdBy_user_id, trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy,
    l.changed AS modified, l.changedBy_user_id AS modifiedBy_user_id, trim(ifnull(mu.firstname, '') || ' ' || ifnull(mu.lastname, '')) AS modifiedBy
FROM tblTrainingLocations l LEFT JOIN tableUsers cu ON cu.intUserCn = l.createdBy_user_id LEFT JOIN tableUsers mu ON mu.intUserCn = l.changedBy_user_id
WHERE l.id = @location_id AND l.isDeleted = 0;
