-- sp_GetTrainingLocations @mandator_id, @statusFilter, @multiMandator: the training locations of a mandator (all with @multiMandator or without
-- @mandator_id), with @statusFilter only those of that status; by sort order and title
SELECT l.id, l.id AS location_id, l.mandator_id, l.title, l.titleForLearners, l.phoneNumber, l.email, l.contactPerson, l.timeToCancel, l.status,
    l.sortOrder, l.address_id, a.streetname, a.zipcode, a.town,
    CAST((SELECT COUNT(*) FROM tblTrainingLocationRooms r WHERE r.location_id = l.id AND r.isDeleted = 0) AS int) AS roomCount
FROM tblTrainingLocations l LEFT JOIN tblAddresses a ON a.id = l.address_id
WHERE l.isDeleted = 0
    AND (@mandator_id IS NULL OR ifnull(@multiMandator, 0) = 1 OR l.mandator_id = @mandator_id)
    AND (@statusFilter IS NULL OR l.status = @statusFilter)
ORDER BY l.sortOrder, l.title;
