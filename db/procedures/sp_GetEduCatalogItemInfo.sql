-- sp_GetEduCatalogItemInfo @item_id, @version, @user_id: what the education catalog shows of the item (of that
-- version, else the current one): its texts, costs, conditions, contact and the places left, with the user's
-- booking of it (bookingState, requested), whether he has it already (isAssigned) and whether the catalog offers it to
-- him (isOffered).
SELECT i.id, i.version, i.itemType_id, i.mandator_id, i.title, ifnull(i.titleForLearners, i.title) AS titleForLearners,
       i.tag, i.description, i.educationTime, i.image_file_id, i.costs, i.cancellationPolicy, i.requirements,
       i.isPermissionRequired, i.maximumParticipants, i.contentOwner, i.infoUrl, i.trainerInfo,
       c.name AS contactName, c.email AS contactEmail, c.telephoneNumber AS contactTelephoneNumber,
       CAST(i.maximumParticipants - (SELECT COUNT(*) FROM tblUserItemBookings x WHERE x.item_id = i.id
                                        AND x.bookingState IN ('Requested', 'Approved', 'Booked', 'BookedWithApproval')) AS int) AS freePlaces,
       b.bookingState, b.requested,
       CAST(EXISTS (SELECT 1 FROM vUserItems ui WHERE ui.user_id = @user_id AND ui.item_id = i.id) AS bit) AS isAssigned,
       CAST(EXISTS (SELECT 1 FROM vUserCatalogItems ci WHERE ci.user_id = @user_id AND ci.item_id = i.id) AS bit) AS isOffered
FROM tblItems i
LEFT JOIN tblContacts c ON c.id = i.contact_id
LEFT JOIN tblUserItemBookings b ON b.item_id = i.id AND b.user_id = @user_id
WHERE i.id = @item_id
  AND ((@version IS NULL AND i.isTempVersion = 0
        AND i.version = (SELECT MAX(x.version) FROM tblItems x WHERE x.id = i.id AND x.isTempVersion = 0))
       OR i.version = @version);
