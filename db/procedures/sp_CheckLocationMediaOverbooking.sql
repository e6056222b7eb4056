-- sp_CheckLocationMediaOverbooking @location_id, @startDate, @endDate, @training_id: the media of a location (its own and its rooms') with the quantity there
-- (sumLocationMedia) and the quantity booked for the other events (all but @training_id) that overlap the period @startDate..@endDate (sumMedia)
SELECT m.id, m.title, m.mediaType_id, m.room_id, m.quantity AS sumLocationMedia,
    CAST(ifnull((SELECT SUM(im.quantity) FROM tblItemsMedia im JOIN tblTrainings t ON t.id = im.item_id
        WHERE im.media_id = m.id AND (@training_id IS NULL OR t.id <> @training_id)
            AND t.startDate < @endDate AND ifnull(t.endDate, t.startDate) > @startDate), 0) AS int) AS sumMedia
FROM tblTrainingLocationMedia m LEFT JOIN tblTrainingLocationRooms r ON r.id = m.room_id
WHERE m.isDeleted = 0 AND (m.location_id = @location_id OR r.location_id = @location_id)
ORDER BY m.title;
