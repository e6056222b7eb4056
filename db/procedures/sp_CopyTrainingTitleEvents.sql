-- sp_CopyTrainingTitleEvents @newTitle_id, @current_user_id, @template4EventsTitle, @defaultEventGlobalRight, @defaultEventOrgUnitsRight: (for sp_CopyTrainingTitle) copies the events listed in temp.trainingTitleCopyEvents that are
-- not done yet, one after the other, each as sp_CopyTrainingEvent copies an event (titled @template4EventsTitle, NULL: its own title), into the title @newTitle_id
SELECT id AS [@source_id] FROM temp.trainingTitleCopyEvents WHERE done = 0 ORDER BY rowid LIMIT 1;
UPDATE temp.trainingTitleCopyEvents SET done = 1 WHERE id = @source_id;
SELECT ifnull(MAX(rowid), 0) AS [@lastEvent] FROM tblTrainings;
EXEC sp_CopyTrainingEvent @source_id, @current_user_id, ifnull(@template4EventsTitle, (SELECT title FROM vItemsCurrent WHERE id = @source_id)), (SELECT titleForLearners FROM vItemsCurrent WHERE id = @source_id), (SELECT tag FROM vItemsCurrent WHERE id = @source_id), @defaultEventGlobalRight, @defaultEventOrgUnitsRight
-- the copy: the event added since, of the source's title and start, that is no source
UPDATE tblTrainings SET trainingTitle_id = @newTitle_id
WHERE rowid > @lastEvent AND id NOT IN (SELECT id FROM temp.trainingTitleCopyEvents)
    AND trainingTitle_id = (SELECT trainingTitle_id FROM tblTrainings WHERE id = @source_id) AND startDate IS (SELECT startDate FROM tblTrainings WHERE id = @source_id);
IF EXISTS (SELECT 1 FROM temp.trainingTitleCopyEvents WHERE done = 0) BEGIN
EXEC sp_CopyTrainingTitleEvents @newTitle_id, @current_user_id, @template4EventsTitle, @defaultEventGlobalRight, @defaultEventOrgUnitsRight
END
