-- sp_DeleteTrainingLocationMedia @current_user_id, @media_id: deletes a medium of a location or room (marked deleted, by @current_user_id) and cancels its
-- bookings for events to come; return status 1 when there is no such medium
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingLocationMedia WHERE id = @media_id AND isDeleted = 0) THEN 0 ELSE 1 END AS [@RETURN_VALUE];
DELETE FROM tblItemsMedia WHERE media_id = @media_id
    AND item_id IN (SELECT t.id FROM tblTrainings t WHERE ifnull(t.endDate, t.startDate) >= getdate());
UPDATE tblTrainingLocationMedia SET isDeleted = 1, changed = getdate(), changedBy_user_id = @current_user_id WHERE id = @media_id AND isDeleted = 0;
