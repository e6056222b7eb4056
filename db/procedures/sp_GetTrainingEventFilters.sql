-- sp_GetTrainingEventFilters @mandator_id, @multiMandator, @current_user_id: the values the filters of the event list offer, from the events (of the mandator, all with multiMandator) the user may see (he owns the item, its global right is read or write,
-- or an organisation unit of his has a right on it): one row per filterType ('year', 'location', 'department', 'trainer') and value (id, name), by type and name
DROP TABLE IF EXISTS temp.trainingEventFilterEvents;
CREATE TEMP TABLE trainingEventFilterEvents AS
SELECT t.id, t.startDate, t.location, t.trainingTitle_id
FROM tblTrainings t JOIN vItemsCurrent i ON i.id = t.id
WHERE (@mandator_id IS NULL OR t.mandator_id = @mandator_id OR ifnull(@multiMandator, 0) = 1)
    AND (i.owner_id = @current_user_id OR i.rightGlobal > 0
        OR EXISTS (SELECT 1 FROM tblItemsOUPermissions p JOIN tblUsersOrganisationUnits uo ON uo.organisationunit_id = p.organisationUnit_id
                   WHERE p.item_id = i.id AND p.version = i.version AND p.isTempVersion = 0 AND p.permission > 0 AND uo.user_id = @current_user_id));

SELECT filterType, id, name FROM (
    SELECT DISTINCT 'year' AS filterType, NULL AS id, strftime('%Y', startDate) AS name FROM temp.trainingEventFilterEvents WHERE startDate IS NOT NULL
    UNION SELECT DISTINCT 'location', NULL, location FROM temp.trainingEventFilterEvents WHERE ifnull(location, '') <> ''
    UNION SELECT DISTINCT 'department', NULL, tt.department FROM temp.trainingEventFilterEvents e JOIN tblTrainingTitles tt ON tt.id = e.trainingTitle_id WHERE ifnull(tt.department, '') <> ''
    UNION SELECT DISTINCT 'trainer', tr.id, trim(ifnull(u.firstname, tr.firstName) || ' ' || ifnull(u.lastname, tr.lastName))
        FROM temp.trainingEventFilterEvents e JOIN tblTrainingsTrainers x ON x.training_id = e.id JOIN tblTrainers tr ON tr.id = x.trainer_id AND tr.isDeleted = 0
        LEFT JOIN v_Users u ON u.intUserCn = tr.user_id)
ORDER BY filterType, name;

DROP TABLE temp.trainingEventFilterEvents;
