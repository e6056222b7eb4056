-- sp_GetTrainingTitleFeedbackPolls @mandatorId, @multiMandator, @testMode: the polls a training title may use (current items of the mandator, all with multiMandator): with @testMode 2 (BOTests.TestDesktopMode.EventFeedback) the event feedback questionnaires (items of type Feedback), else the polls (items of type Poll);
-- each with the number of titles that use it so (usedByTitles: as eventFeedback_id, else as test_id), by title
SELECT i.id, i.title, i.titleForLearners, i.tag, i.mandator_id, i.itemType_id,
    CAST((SELECT COUNT(*) FROM tblTrainingTitles tt WHERE (@testMode = 2 AND tt.eventFeedback_id = i.id) OR (ifnull(@testMode, 0) <> 2 AND tt.test_id = i.id)) AS int) AS usedByTitles
FROM vItemsCurrent i
WHERE i.itemType_id = CASE WHEN @testMode = 2 THEN 15 ELSE 3 END AND i.deleted IS NULL
    AND (ifnull(@multiMandator, 0) = 1 OR @mandatorId IS NULL OR i.mandator_id = @mandatorId)
ORDER BY i.title;
