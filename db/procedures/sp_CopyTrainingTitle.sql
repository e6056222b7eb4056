-- sp_CopyTrainingTitle @id, @template4Title, @template4TitleForLearners, @template4EventsTitle, @copyWithTrainings, @defaultTitleGlobalRight, @defaultTitleOrgUnitsRight, @defaultEventGlobalRight, @defaultEventOrgUnitsRight, @shouldInherit, @template4tag, @current_user_id:
-- copies a training title as a new one (its current item row with the new title, title for learners, tag (NULL: the old one), the global right @defaultTitleGlobalRight, owned by the current user; the title's
-- data, mandators, main focuses, subjects and organisation units' rights, @defaultTitleOrgUnitsRight where one is 0); with @copyWithTrainings also its events, each as sp_CopyTrainingEvent copies one (titled
-- @template4EventsTitle, NULL: their own title; with the global right @defaultEventGlobalRight, with @shouldInherit the new title's), in the new title. Return status 2 if there is no such title.
SELECT CASE WHEN EXISTS (SELECT 1 FROM tblTrainingTitles WHERE id = @id) THEN 0 ELSE 2 END AS [@RETURN_VALUE];
SELECT lower(newid()) AS [@newTitle_id] WHERE @RETURN_VALUE = 0;

DROP TABLE IF EXISTS temp.trainingTitleCopy;
CREATE TEMP TABLE trainingTitleCopy AS SELECT * FROM vItemsCurrent WHERE id = @id AND @newTitle_id IS NOT NULL;
UPDATE temp.trainingTitleCopy SET id = @newTitle_id, version = 1, mainVersion = 1, title = ifnull(@template4Title, title),
    titleForLearners = @template4TitleForLearners, tag = ifnull(@template4tag, tag), rightGlobal = ifnull(@defaultTitleGlobalRight, rightGlobal),
    owner_id = ifnull(@current_user_id, owner_id), created = getdate(), createdBy_user_id = @current_user_id, versionCreated = getdate(), versionCreatedBy_user_id = @current_user_id;
INSERT INTO tblItems SELECT * FROM temp.trainingTitleCopy;
DROP TABLE temp.trainingTitleCopy;

CREATE TEMP TABLE trainingTitleCopy AS SELECT * FROM tblTrainingTitles WHERE id = @id AND @newTitle_id IS NOT NULL;
UPDATE temp.trainingTitleCopy SET id = @newTitle_id, isArchived = 0, created = getdate(), createdBy_user_id = @current_user_id, changed = NULL, changedBy_user_id = NULL;
INSERT INTO tblTrainingTitles SELECT * FROM temp.trainingTitleCopy;
DROP TABLE temp.trainingTitleCopy;

INSERT INTO tblTrainingTitlesMandators SELECT @newTitle_id, mandator_id, notes, neededSeats1, neededSeats2, neededSeats3, neededSeats4, neededSeats5, neededSeats6
FROM tblTrainingTitlesMandators WHERE trainingTitle_id = @id AND @newTitle_id IS NOT NULL;
INSERT INTO tblTrainingTitlesMainFocuses (trainingTitle_id, mainFocus_id) SELECT @newTitle_id, mainFocus_id FROM tblTrainingTitlesMainFocuses WHERE trainingTitle_id = @id AND @newTitle_id IS NOT NULL;
INSERT INTO tblTrainingTitlesSubjects (trainingTitle_id, subject_id) SELECT @newTitle_id, subject_id FROM tblTrainingTitlesSubjects WHERE trainingTitle_id = @id AND @newTitle_id IS NOT NULL;
INSERT INTO tblItemsOUPermissions (item_id, organisationUnit_id, permission, version)
SELECT @newTitle_id, organisationUnit_id, CASE WHEN permission = 0 THEN ifnull(@defaultTitleOrgUnitsRight, 0) ELSE permission END, 1
FROM tblItemsOUPermissions WHERE item_id = @id AND isTempVersion = 0 AND @newTitle_id IS NOT NULL
    AND version = (SELECT MAX(version) FROM tblItemsOUPermissions WHERE item_id = @id AND isTempVersion = 0);

DROP TABLE IF EXISTS temp.trainingTitleCopyEvents;
CREATE TEMP TABLE trainingTitleCopyEvents AS
SELECT id, 0 AS done FROM tblTrainings WHERE trainingTitle_id = @id AND ifnull(@copyWithTrainings, 0) = 1 AND @newTitle_id IS NOT NULL ORDER BY startDate, id;
SELECT CASE WHEN ifnull(@shouldInherit, 0) = 1 THEN ifnull(@defaultTitleGlobalRight, (SELECT rightGlobal FROM vItemsCurrent WHERE id = @id)) ELSE @defaultEventGlobalRight END AS [@eventGlobalRight];
IF EXISTS (SELECT 1 FROM temp.trainingTitleCopyEvents) BEGIN
EXEC sp_CopyTrainingTitleEvents @newTitle_id, @current_user_id, @template4EventsTitle, @eventGlobalRight, @defaultEventOrgUnitsRight
END
DROP TABLE temp.trainingTitleCopyEvents;
