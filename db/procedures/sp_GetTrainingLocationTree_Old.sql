-- sp_GetTrainingLocationTree_Old @mandator_id, @titleFilter, @locationFilter, @roomCategoryFilter, @statusFilter: the older tree: the locations
-- (nodeType 1), their rooms (nodeType 2) and the media (nodeType 3) of each room (parent_id: the room) or of the location itself (parent_id: the
-- location), each node before what hangs on it; rooms without media are listed as well. Filters as sp_GetTrainingLocationTree (each when given):
-- @titleFilter a part of the title of the location, room or medium, @locationFilter a part of the location's title, @roomCategoryFilter the room's
-- category, @statusFilter the status of location and room
SELECT n.id, CAST(n.parent_id AS uniqueidentifier) AS parent_id, n.nodeType, n.location_id, n.room_id, n.title, n.titleForLearners, n.status, n.category_id, n.mediaType_id, n.quantity, n.mandator_id
FROM (
    SELECT l.id, NULL AS parent_id, 1 AS nodeType, l.id AS location_id, NULL AS room_id, l.title, l.titleForLearners, l.status, NULL AS category_id,
        NULL AS mediaType_id, NULL AS quantity, l.mandator_id, l.sortOrder AS locationSort, l.title AS locationTitle, -1 AS roomSort, '' AS roomTitle
    FROM tblTrainingLocations l
    WHERE l.isDeleted = 0 AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
        AND (@locationFilter IS NULL OR l.title LIKE '%' || @locationFilter || '%') AND (@statusFilter IS NULL OR l.status = @statusFilter)
        AND (@roomCategoryFilter IS NULL OR EXISTS (SELECT 1 FROM tblTrainingLocationRooms r WHERE r.location_id = l.id AND r.isDeleted = 0
            AND r.category_id = @roomCategoryFilter))
        AND (@titleFilter IS NULL OR l.title LIKE '%' || @titleFilter || '%'
            OR EXISTS (SELECT 1 FROM tblTrainingLocationRooms r WHERE r.location_id = l.id AND r.isDeleted = 0 AND r.title LIKE '%' || @titleFilter || '%')
            OR EXISTS (SELECT 1 FROM tblTrainingLocationMedia m LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id
                WHERE m.isDeleted = 0 AND (m.location_id = l.id OR r.location_id = l.id) AND m.title LIKE '%' || @titleFilter || '%'))
    UNION ALL
    SELECT r.id, r.location_id, 2, r.location_id, r.id, r.title, r.titleForLearners, r.status, r.category_id, NULL, NULL, l.mandator_id,
        l.sortOrder, l.title, r.sortOrder, r.title
    FROM tblTrainingLocationRooms r JOIN tblTrainingLocations l ON l.id = r.location_id
    WHERE r.isDeleted = 0 AND l.isDeleted = 0 AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
        AND (@locationFilter IS NULL OR l.title LIKE '%' || @locationFilter || '%')
        AND (@statusFilter IS NULL OR (r.status = @statusFilter AND l.status = @statusFilter))
        AND (@roomCategoryFilter IS NULL OR r.category_id = @roomCategoryFilter)
        AND (@titleFilter IS NULL OR r.title LIKE '%' || @titleFilter || '%' OR l.title LIKE '%' || @titleFilter || '%'
            OR EXISTS (SELECT 1 FROM tblTrainingLocationMedia m WHERE m.room_id = r.id AND m.isDeleted = 0 AND m.title LIKE '%' || @titleFilter || '%'))
    UNION ALL
    SELECT m.id, ifnull(m.room_id, ifnull(r.location_id, m.location_id)), 3, l.id, m.room_id, m.title, NULL, ifnull(r.status, l.status), r.category_id,
        m.mediaType_id, m.quantity, l.mandator_id, l.sortOrder, l.title, ifnull(r.sortOrder, 2147483647), ifnull(r.title, '')
    FROM tblTrainingLocationMedia m LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id AND r.isDeleted = 0
    JOIN tblTrainingLocations l ON l.id = ifnull(r.location_id, m.location_id)
    WHERE m.isDeleted = 0 AND l.isDeleted = 0 AND (m.room_id IS NULL OR r.id IS NOT NULL) AND (@mandator_id IS NULL OR l.mandator_id = @mandator_id)
        AND (@locationFilter IS NULL OR l.title LIKE '%' || @locationFilter || '%')
        AND (@statusFilter IS NULL OR (ifnull(r.status, @statusFilter) = @statusFilter AND l.status = @statusFilter))
        AND (@roomCategoryFilter IS NULL OR r.category_id = @roomCategoryFilter)
        AND (@titleFilter IS NULL OR m.title LIKE '%' || @titleFilter || '%' OR r.title LIKE '%' || @titleFilter || '%' OR l.title LIKE '%' || @titleFilter || '%')) n
ORDER BY n.locationSort, n.locationTitle, n.location_id, n.roomSort, n.roomTitle, n.room_id, n.nodeType, n.title;
