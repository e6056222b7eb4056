-- fn_IsTrainerFor(@training_id, @user_id): 1 when the user is one of the (not deleted) trainers of the event, else 0
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingsTrainers x JOIN tblTrainers tr ON tr.id = x.trainer_id
    WHERE x.training_id = @training_id AND tr.user_id = @user_id AND tr.isDeleted = 0) THEN 1 ELSE 0 END
