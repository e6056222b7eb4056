-- sp_GetCurrentTrainingTitleGlobalRight @itemId, @multiMandator, @userMandatorId, @itemMandatorId: the global right of a training title's current item row (of the user's mandator, or any with multiMandator)
SELECT i.id, i.rightGlobal AS right_global, i.mandator_id
FROM vItemsCurrent i
WHERE i.id = @itemId AND (ifnull(@multiMandator, 0) = 1 OR i.mandator_id = ifnull(@itemMandatorId, @userMandatorId));
