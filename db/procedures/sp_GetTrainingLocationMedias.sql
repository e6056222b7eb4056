-- sp_GetTrainingLocationMedias @mandator_id, @titleFilter, @locationFilter, @roomFilter, @mediaTypeFilter, @manufacturerFilter, @bookingTrainingFilter, @bookingAppointmentFilter, @BookingStartDate, @BookingEndDate, @sortColumn, @sortOrder, @multiMandator, @freeMediaOnly, @cursorPos, @recordsPerPage, @language_id, @recordsInDatabase OUTPUT: a page of the media of the locations and rooms (of @mandator_id unless @multiMandator) matching the filters
-- (each when given): a part of the title, the location (directly or through the room), the room, the media type, a part of the manufacturer, booked
-- for the event @bookingTrainingFilter / the appointment @bookingAppointmentFilter; @BookingStartDate / @BookingEndDate: booked (with @freeMediaOnly:
-- not fully booked) by events overlapping that period. Each row with the quantity booked in the period (bookedQuantity). Sorted by @sortColumn
-- ('title', 'location', 'room', 'manufacturer', 'quantity', 'mediatype'; else title), @sortOrder 1 descending; recordsInDatabase: all matching
-- (@language_id: nothing to pick: media and their types hold no texts per language)
DROP TABLE IF EXISTS temp.trainingLocationMediasByFilter;

CREATE TEMP TABLE trainingLocationMediasByFilter AS
SELECT m.id, CAST(ifnull((SELECT SUM(im.quantity) FROM tblItemsMedia im JOIN tblTrainings t ON t.id = im.item_id WHERE im.media_id = m.id
        AND (@BookingStartDate IS NULL OR ifnull(t.endDate, t.startDate) >= @BookingStartDate) AND (@BookingEndDate IS NULL OR t.startDate <= @BookingEndDate)), 0) AS int) AS bookedQuantity
FROM tblTrainingLocationMedia m LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id
WHERE m.isDeleted = 0
    AND (@mandator_id IS NULL OR ifnull(@multiMandator, 0) = 1 OR m.mandator_id = @mandator_id)
    AND (@titleFilter IS NULL OR m.title LIKE '%' || @titleFilter || '%')
    AND (@locationFilter IS NULL OR m.location_id = @locationFilter OR r.location_id = @locationFilter)
    AND (@roomFilter IS NULL OR m.room_id = @roomFilter)
    AND (@mediaTypeFilter IS NULL OR m.mediaType_id = @mediaTypeFilter)
    AND (@manufacturerFilter IS NULL OR m.manufacturer LIKE '%' || @manufacturerFilter || '%')
    AND (@bookingTrainingFilter IS NULL OR EXISTS (SELECT 1 FROM tblItemsMedia im WHERE im.media_id = m.id AND im.item_id = @bookingTrainingFilter))
    AND (@bookingAppointmentFilter IS NULL OR EXISTS (SELECT 1 FROM tblItemsMedia im WHERE im.media_id = m.id AND im.item_id = @bookingAppointmentFilter));

DELETE FROM temp.trainingLocationMediasByFilter WHERE (@BookingStartDate IS NOT NULL OR @BookingEndDate IS NOT NULL)
    AND ((ifnull(@freeMediaOnly, 0) = 0 AND bookedQuantity = 0)
        OR (ifnull(@freeMediaOnly, 0) = 1 AND bookedQuantity >= (SELECT m.quantity FROM tblTrainingLocationMedia m WHERE m.id = trainingLocationMediasByFilter.id)));
DELETE FROM temp.trainingLocationMediasByFilter WHERE @BookingStartDate IS NULL AND @BookingEndDate IS NULL AND ifnull(@freeMediaOnly, 0) = 1
    AND bookedQuantity >= (SELECT m.quantity FROM tblTrainingLocationMedia m WHERE m.id = trainingLocationMediasByFilter.id);

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingLocationMediasByFilter;

SELECT m.id, m.id AS media_id, m.mandator_id, m.mediaType_id, m.title, m.description, m.quantity, f.bookedQuantity, m.manufacturer, m.serialNumber,
    m.supplier, m.purchaseYear, m.purchaseCost, m.inventoryNumber, m.otherLocation, m.room_id, r.title AS roomTitle,
    CAST(ifnull(r.location_id, m.location_id) AS uniqueidentifier) AS location_id, l.title AS locationTitle
FROM temp.trainingLocationMediasByFilter f JOIN tblTrainingLocationMedia m ON m.id = f.id
LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id LEFT JOIN tblTrainingLocations l ON l.id = ifnull(r.location_id, m.location_id)
ORDER BY CASE WHEN ifnull(@sortOrder, 0) = 0 THEN CASE @sortColumn WHEN 'location' THEN l.title WHEN 'room' THEN r.title WHEN 'manufacturer' THEN m.manufacturer
        WHEN 'quantity' THEN m.quantity WHEN 'mediatype' THEN m.mediaType_id ELSE m.title END END ASC,
    CASE WHEN @sortOrder = 1 THEN CASE @sortColumn WHEN 'location' THEN l.title WHEN 'room' THEN r.title WHEN 'manufacturer' THEN m.manufacturer
        WHEN 'quantity' THEN m.quantity WHEN 'mediatype' THEN m.mediaType_id ELSE m.title END END DESC,
    m.title
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainingLocationMediasByFilter;
