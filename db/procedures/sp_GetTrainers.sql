-- sp_GetTrainers @mandator_id, @multiMandator, @internal, @pattern1, @pattern2, @trainingTitleId, @sortOrder, @cursorPos, @recordsPerPage, @onlyVisible, @recordsInDatabase OUTPUT: a page of the trainers (internal 1/0/NULL: internal, external, all; patterns match the names; sortOrder BOTrainers.SortSpec; with @trainingTitleId only the trainers that may train its events: the qualified ones when the title allows only qualified trainers; with @onlyVisible only external trainers and internal ones whose user account is neither deleted nor blocked)
DROP TABLE IF EXISTS temp.trainersFound;
CREATE TEMP TABLE trainersFound AS
SELECT tr.rowid AS rid
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tr.isDeleted = 0 AND (@mandator_id IS NULL OR tr.mandator_id = @mandator_id OR (ifnull(@multiMandator, 0) = 1 AND tr.multiMandator = 1))
    AND (@internal IS NULL OR (@internal = 1 AND tr.user_id IS NOT NULL) OR (@internal = 0 AND tr.user_id IS NULL))
    AND (@pattern1 IS NULL OR ifnull(u.lastname, tr.lastName) LIKE @pattern1 OR ifnull(u.firstname, tr.firstName) LIKE @pattern1)
    AND (@pattern2 IS NULL OR ifnull(u.lastname, tr.lastName) LIKE @pattern2 OR ifnull(u.firstname, tr.firstName) LIKE @pattern2)
    AND (@trainingTitleId IS NULL OR tr.isQualifiedTrainer <> 0
        OR NOT EXISTS (SELECT 1 FROM tblTrainingTitles tt WHERE tt.id = @trainingTitleId AND tt.onlyQualifiedTrainersAllowed = 1))
    AND (ifnull(@onlyVisible, 0) = 0 OR tr.user_id IS NULL OR (u.intUserCn IS NOT NULL AND u.blocked = 0));

SELECT COUNT(*) AS [@recordsInDatabase] FROM temp.trainersFound;

SELECT tr.id, tr.mandator_id, tr.user_id, CAST(CASE WHEN tr.user_id IS NULL THEN 0 ELSE 1 END AS bit) AS isInternal,
    CAST(ifnull(u.lastname, tr.lastName) AS nvarchar) AS lastName, CAST(ifnull(u.firstname, tr.firstName) AS nvarchar) AS firstName,
    u.descUserCn AS login, CAST(NULL AS nvarchar) AS contactPerson, tr.email, tr.company, tr.city, tr.isQualifiedTrainer
FROM tblTrainers tr LEFT JOIN v_Users u ON u.intUserCn = tr.user_id
WHERE tr.rowid IN (SELECT rid FROM temp.trainersFound)
ORDER BY
    CASE @sortOrder WHEN 0 THEN ifnull(u.lastname, tr.lastName) WHEN 2 THEN ifnull(u.firstname, tr.firstName) WHEN 4 THEN u.descUserCn END ASC,
    CASE @sortOrder WHEN 1 THEN ifnull(u.lastname, tr.lastName) WHEN 3 THEN ifnull(u.firstname, tr.firstName) WHEN 5 THEN u.descUserCn END DESC
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;

DROP TABLE temp.trainersFound;
