-- sp_GetUserCountForTrainingTitle @current_user_id, @trainingTitle_id, @orgUnitIds, @targetGroupIds, @eventsFromDate, @eventsUntilDate, @childManagersOnly:
-- the users of the events of a title (starting from @eventsFromDate, up to @eventsUntilDate, when given) counted by their status: one row with
-- userCount (users with a status), bookedUserCount (holding a seat), waitingUserCount, participatedUserCount, cancelledUserCount. Only users in
-- @orgUnitIds (and the units below them unless @childManagersOnly) and in @targetGroupIds (each when given) whom @current_user_id may see
-- (fn_IsUserVisibleToUser)
SELECT CAST(COUNT(DISTINCT s.user_id) AS int) AS userCount,
    CAST(COUNT(DISTINCT CASE WHEN s.statusCode IN ('S30_BOOKED', 'S50_INVITED', 'S55_INVITATION_ACKNOWLEDGED') THEN s.user_id END) AS int) AS bookedUserCount,
    CAST(COUNT(DISTINCT CASE WHEN s.statusCode = 'S27_IS_WAITING' THEN s.user_id END) AS int) AS waitingUserCount,
    CAST(COUNT(DISTINCT CASE WHEN s.statusCode IN ('S82_WAS_PRESENT', 'S85_PARTICIPATED_NO_POLLS', 'S90_PARTICIPATED') THEN s.user_id END) AS int) AS participatedUserCount,
    CAST(COUNT(DISTINCT CASE WHEN s.statusCode = 'S60_CANCELLED' THEN s.user_id END) AS int) AS cancelledUserCount
FROM vUserTrainingLastStatus s JOIN tblTrainings t ON t.id = s.training_id
WHERE t.trainingTitle_id = @trainingTitle_id
    AND (@eventsFromDate IS NULL OR t.startDate >= @eventsFromDate)
    AND (@eventsUntilDate IS NULL OR t.startDate <= @eventsUntilDate)
    AND (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = s.user_id
        AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
            UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
    AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id
        WHERE ut.UserCn = s.user_id))
    AND dbo.fn_IsUserVisibleToUser(s.user_id, @current_user_id) = 1;
