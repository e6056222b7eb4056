-- sp_GetTrainingTitlesFast @mandator_id, @multiMandator, @id, @filter, @currentUserId, @hasFullItemRight, @hasEvents, @archivedFilter, @recordsInDatabase OUTPUT: the training titles (of the mandator or given to it, all with multiMandator; only @id when given) whose title or tag contains @filter,
-- with @hasEvents (TrainingTitlesSelectionType) 1 only those with events, 2 only those without, @archivedFilter 0/1 only the not archived / archived ones, that @currentUserId may see (@hasFullItemRight, or he owns the item, its global right is read or write, or an organisation unit of his has a right on it), by title; recordsInDatabase: their number
DROP TABLE IF EXISTS temp.trainingTitlesFast;
CREATE TEMP TABLE trainingTitlesFast AS
SELECT tt.id
FROM tblTrainingTitles tt JOIN vItemsCurrent i ON i.id = tt.id
WHERE (@mandator_id IS NULL OR tt.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1
        OR EXISTS (SELECT 1 FROM tblTrainingTitlesMandators m WHERE m.trainingTitle_id = tt.id AND m.mandator_id = @mandator_id))
    AND (@id IS NULL OR tt.id = @id)
    AND (@filter IS NULL OR i.title LIKE '%' || @filter || '%' OR i.tag LIKE '%' || @filter || '%')
    AND (ifnull(@hasEvents, 0) = 0 OR (@hasEvents = 1) = EXISTS (SELECT 1 FROM tblTrainings t WHERE t.trainingTitle_id = tt.id))
    AND (@archivedFilter IS NULL OR tt.isArchived = @archivedFilter)
    AND (ifnull(@hasFullItemRight, 0) = 1 OR i.owner_id = @currentUserId OR i.rightGlobal > 0
        OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @currentUserId));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainingTitlesFast;

SELECT tt.id, tt.mandator_id, i.title, i.titleForLearners, i.tag, tt.workflow, tt.department, tt.trainingType_id, tt.isArchived, tt.allowReservation,
    CAST((SELECT COUNT(*) FROM tblTrainings t WHERE t.trainingTitle_id = tt.id) AS int) AS trainingEvents
FROM temp.trainingTitlesFast f JOIN tblTrainingTitles tt ON tt.id = f.id JOIN vItemsCurrent i ON i.id = tt.id
ORDER BY i.title;

DROP TABLE temp.trainingTitlesFast;
