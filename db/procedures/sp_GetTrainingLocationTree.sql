-- sp_GetTrainingLocationTree @mandator_id, @titleFilter, @locationFilter, @roomCategoryFilter, @statusFilter: the locations (nodeType 1) and their rooms
-- (nodeType 2, parent_id: the location) as a tree, each location before its rooms. Filters (each when given): @titleFilter a part of the title of the
-- location or room, @locationFilter a part of the location's title, @roomCategoryFilter the room's category (a location only with a room of it),
-- @statusFilter the status of the location and room
SELECT n.id, n.parent_id, n.nodeType, n.location_id, n.title, n.titleForLearners, n.status, n.category_id, n.maxParticipants, n.roomNumber, n.mandator_id
FROM (
    SELECT l.id, NULL AS parent_id, 1 AS nodeType, l.id AS location_id, l.title, l.titleForLearners, l.status, NULL AS category_id,
        NULL AS maxParticipants, NULL AS roomNumber, l.mandator_id, l.sortOrder AS locationSort, l.title AS locationTitle, -1 AS roomSort
    FROM tblTrainingLocations l
    WHERE l.isDeleted = 0 AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
        AND (@locationFilter IS NULL OR l.title LIKE '%' || @locationFilter || '%')
        AND (@statusFilter IS NULL OR l.status = @statusFilter)
        AND (@titleFilter IS NULL OR l.title LIKE '%' || @titleFilter || '%' OR EXISTS (SELECT 1 FROM tblTrainingLocationRooms r
            WHERE r.location_id = l.id AND r.isDeleted = 0 AND r.title LIKE '%' || @titleFilter || '%'))
        AND (@roomCategoryFilter IS NULL OR EXISTS (SELECT 1 FROM tblTrainingLocationRooms r
            WHERE r.location_id = l.id AND r.isDeleted = 0 AND r.category_id = @roomCategoryFilter))
    UNION ALL
    SELECT r.id, r.location_id, 2, r.location_id, r.title, r.titleForLearners, r.status, r.category_id, r.maxParticipants, r.roomNumber, l.mandator_id,
        l.sortOrder, l.title, r.sortOrder
    FROM tblTrainingLocationRooms r JOIN tblTrainingLocations l ON l.id = r.location_id
    WHERE r.isDeleted = 0 AND l.isDeleted = 0 AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
        AND (@locationFilter IS NULL OR l.title LIKE '%' || @locationFilter || '%')
        AND (@statusFilter IS NULL OR (r.status = @statusFilter AND l.status = @statusFilter))
        AND (@titleFilter IS NULL OR r.title LIKE '%' || @titleFilter || '%' OR l.title LIKE '%' || @titleFilter || '%')
        AND (@roomCategoryFilter IS NULL OR r.category_id = @roomCategoryFilter)) n
ORDER BY n.locationSort, n.locationTitle, n.location_id, n.roomSort, n.title;
