-- sp_GetTrainingTitlesWithFeedback @mandator_id: the mandator's training titles (id, title; not deleted) that ask for an
-- event feedback or of whose events participants gave feedback.
SELECT i.id, i.title
FROM tblTrainingTitles tt
JOIN vItemsCurrent i ON i.id = tt.id AND i.deleted IS NULL
WHERE tt.mandator_id = @mandator_id
  AND (tt.eventFeedback_id IS NOT NULL
       OR EXISTS (SELECT 1 FROM tblTrainings t JOIN tblTrainingFeedback f ON f.training_id = t.id WHERE t.trainingTitle_id = tt.id))
ORDER BY i.title;
