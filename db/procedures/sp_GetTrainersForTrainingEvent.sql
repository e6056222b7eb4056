-- sp_GetTrainersForTrainingEvent @trainingId, @pattern1, @pattern2, @hotel_id: the trainers of an event by their position
SELECT tr.id, tr.id AS trainer_id, tt.training_id, tt.sortOrder, tt.virtualSessionCode, tr.user_id,
    CAST(CASE WHEN tr.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS isInternal,
    CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName,
    u.descUserCn AS login, tr.email, tr.telephoneNumber, tr.company, tr.deleted
FROM tblTrainingsTrainers tt JOIN tblTrainers tr ON tr.id = tt.trainer_id LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tt.training_id = @trainingId
    AND (@pattern1 IS NULL OR ifnull(u.lastname, tr.lastName) LIKE @pattern1 OR ifnull(u.firstname, tr.firstName) LIKE @pattern1)
    AND (@pattern2 IS NULL OR ifnull(u.lastname, tr.lastName) LIKE @pattern2 OR ifnull(u.firstname, tr.firstName) LIKE @pattern2)
    AND (@hotel_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsHotelsUsers hu WHERE hu.training_id = tt.training_id AND hu.hotel_id = @hotel_id AND hu.user_id = tr.user_id))
ORDER BY tt.sortOrder;
