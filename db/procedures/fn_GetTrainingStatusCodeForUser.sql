-- fn_GetTrainingStatusCodeForUser(@mandator_id, @training_id, @user_id): the user's status in an event, the status code
-- (a BOTraining.BookingStatus name) of his last booking action, when the mandator may use the event
-- (fn_IsTrainingOfMandator); NULL: none
SELECT ls.statusCode FROM vUserTrainingLastStatus ls
WHERE ls.training_id = @training_id AND ls.user_id = @user_id AND fn_IsTrainingOfMandator(@mandator_id, @training_id) = 1
