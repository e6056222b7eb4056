-- sp_GetTrainingLocationMediaTypeQuantity @media_id, @startDate, @endDate, @exceptTrainingId: the quantity of a medium booked for events (return status);
-- with @startDate / @endDate only the events whose time overlaps that period, without the event @exceptTrainingId
SELECT CAST(ifnull(SUM(im.quantity), 0) AS int) AS [@RETURN_VALUE]
FROM tblItemsMedia im JOIN tblTrainings t ON t.id = im.item_id
WHERE im.media_id = @media_id
    AND (@startDate IS NULL OR ifnull(t.endDate, t.startDate) >= @startDate)
    AND (@endDate IS NULL OR t.startDate <= @endDate)
    AND (@exceptTrainingId IS NULL OR t.id <> @exceptTrainingId);
