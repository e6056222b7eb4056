-- sp_GetTrainingAgendaDays @training_id: the agenda days of an event in order
SELECT id, training_id, active, startTime, orderId FROM tblTrainingAgendaDays WHERE training_id = @training_id ORDER BY orderId;
