-- sp_ArchiveTrainingTitle @id, @set: archives (set 1) or restores (set 0) a training title; a title with events to come is not archived, the answer says why (NULL: done)
SELECT CASE WHEN ifnull(@set, 1) = 1 AND EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingTitle_id = @id AND t.isCancelled = 0 AND t.startDate > getdate())
    THEN 'The training title has events to come.' END AS [@message];
UPDATE tblTrainingTitles SET isArchived = ifnull(@set, 1), changed = getdate() WHERE id = @id AND @message IS NULL;
SELECT CAST(@message AS nvarchar) AS message;
