-- sp_GetHotel @hotel_id: the hotel, with who created and last changed it and the number of events it is assigned to
SELECT h.id, h.id AS hotel_id, h.mandator_id, h.title, h.titleForLearners, h.lockbox, h.phoneNumber, h.faxNumber, h.email, h.homepage,
    h.contactPerson, h.status, h.info, h.comment, h.package, h.singleRoom, h.doubleRoom, h.lunchPackage, h.dinnerPackage, h.iban, h.swift,
    h.timeToCancel, h.address_id, h.parkingAddress_id, h.created, h.createdBy_user_id,
    trim(ifnull(cu.firstname, '') || ' ' || ifnull(cu.lastname, '')) AS createdBy, h.changed AS modified, h.changedBy_user_id AS modifiedBy_user_id,
    trim(ifnull(mu.firstname, '') || ' ' || ifnull(mu.lastname, '')) AS modifiedBy,
    (SELECT COUNT(*) FROM tblTrainingsHotels th WHERE th.hotel_id = h.id) AS assignedCount
FROM tblHotels h LEFT JOIN tableUsers cu ON cu.intUserCn = h.createdBy_user_id LEFT JOIN tableUsers mu ON mu.intUserCn = h.changedBy_user_id
WHERE h.id = @hotel_id AND h.isDeleted = 0;
