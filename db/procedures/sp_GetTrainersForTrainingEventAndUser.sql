-- sp_GetTrainersForTrainingEventAndUser @training_id, @user_id, @includingOldAssignments: the trainers of an event as a participant sees them (names, mail, company; with @includingOldAssignments also deleted trainers), each with whether the user finished a feedback about him (feedbackGiven), by their position
SELECT tr.id, tr.id AS trainer_id, tr.user_id, CAST(CASE WHEN tr.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS isInternal,
    CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName, CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName,
    CAST(ifnull(c.email, tr.email) AS nvarchar) AS email, tr.company, tr.description, x.sortOrder, tr.isDeleted,
    CAST(CASE WHEN EXISTS (SELECT 1 FROM tblTrainingFeedback f WHERE f.training_id = x.training_id AND f.user_id = @user_id AND f.trainer_id = tr.id AND f.finished IS NOT NULL)
        THEN 1 ELSE 0 END AS bit) AS feedbackGiven
FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id
LEFT JOIN v_Users u ON u.intUserCn = tr.user_id LEFT JOIN tblUsersContacts c ON c.user_id = u.intUserCn AND c.contactType_id = 1
WHERE x.training_id = @training_id AND (ifnull(@includingOldAssignments, 0) = 1 OR tr.isDeleted = 0)
ORDER BY x.sortOrder;
