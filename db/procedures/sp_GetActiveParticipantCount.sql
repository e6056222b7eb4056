-- sp_GetActiveParticipantCount @current_user_id, @mandator_id, @training_id, @title_id, @trainer_id, @department, @startDate, @endDate, @perUserTraining, @allUsers, @orgUnitIds, @targetGroupIds, @childManagersOnly: the active participants (booked, invited, confirmed, present, participated) of the events
-- (not cancelled) matching the filters (each when given): the mandator's, the event, the title, with the trainer, the title's department, starting from
-- @startDate, up to @endDate. @perUserTraining 1: a row per event (training_id, title, startDate, participantCount), else one row (participantCount: the
-- seats taken, userCount: the users). Users: with @allUsers all, else only those in @orgUnitIds (and the units below them unless @childManagersOnly) and
-- in @targetGroupIds, and only those @current_user_id may see (fn_IsUserVisibleToUser)
DROP TABLE IF EXISTS temp.activeParticipants;

CREATE TEMP TABLE activeParticipants AS
SELECT s.training_id, s.user_id
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id LEFT JOIN tblTrainingTitles tt ON tt.id = t.trainingTitle_id
WHERE s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED', 'S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED')
    AND t.isCancelled = 0
    AND (@mandator_id IS NULL OR t.mandator_id = @mandator_id)
    AND (@training_id IS NULL OR t.id = @training_id)
    AND (@title_id IS NULL OR t.trainingTitle_id = @title_id)
    AND (@trainer_id IS NULL OR EXISTS (SELECT 1 FROM tblTrainingsTrainers tr WHERE tr.training_id = t.id AND tr.trainer_id = @trainer_id))
    AND (@department IS NULL OR tt.department = @department)
    AND (@startDate IS NULL OR t.startDate >= @startDate)
    AND (@endDate IS NULL OR t.startDate <= @endDate)
    AND (ifnull(@allUsers, 0) = 1 OR (
        (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = s.user_id
            AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
                UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
        AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id
            WHERE ut.UserCn = s.user_id))
        AND dbo.fn_IsUserVisibleToUser(s.user_id, @current_user_id) = 1));

IF ifnull(@perUserTraining, 0) = 1
BEGIN
    SELECT CAST(a.training_id AS uniqueidentifier) AS training_id, i.title, t.startDate, CAST(COUNT(*) AS int) AS participantCount
    FROM temp.activeParticipants a JOIN tblTrainings t ON t.id = a.training_id LEFT JOIN vItemsCurrent i ON i.id = t.id
    GROUP BY a.training_id, i.title, t.startDate
    ORDER BY t.startDate, i.title;
END
ELSE
BEGIN
    SELECT CAST(COUNT(*) AS int) AS participantCount, CAST(COUNT(DISTINCT user_id) AS int) AS userCount FROM temp.activeParticipants;
END

DROP TABLE temp.activeParticipants;
