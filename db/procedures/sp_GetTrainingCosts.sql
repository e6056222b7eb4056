-- sp_GetTrainingCosts @current_user_id, @mandator_id, @orgUnitIds, @targetGroupIds, @startDate, @endDate, @cursorPos, @recordsPerPage, @childManagersOnly: a page of the mandator's events (starting in the period) with their costs, each row with recordsInDatabase (all events) and costSummary (the costs of all of them).
-- With @orgUnitIds (typeGuidList) or @targetGroupIds (typeIntList) only the costs of the users in those units (with @childManagersOnly only the users assigned to them directly, else also those of the units below) or target groups count; of the target groups only those that @current_user_id owns or manages.
SELECT t.id AS training_id, i.title, i.titleForLearners, t.startDate, t.endDate,
    CAST(ifnull(c.amount, 0) AS decimal(18, 2)) AS amount,
    COUNT(*) OVER () AS recordsInDatabase,
    CAST(SUM(ifnull(c.amount, 0)) OVER () AS int) AS costSummary
FROM tblTrainings t LEFT JOIN vItemsCurrent i ON i.id = t.id
JOIN (SELECT ec.trainingEvent_id, SUM(ec.amount) AS amount FROM tblTrainingEventCosts ec
      WHERE (NOT EXISTS (SELECT 1 FROM @orgUnitIds) OR EXISTS (SELECT 1 FROM tblUsersOrganisationUnits uo WHERE uo.user_id = ec.user_id
                AND uo.organisationunit_id IN (WITH RECURSIVE below(id) AS (SELECT id FROM @orgUnitIds
                    UNION SELECT ou.id FROM tblOrganisationUnits ou JOIN below b ON ou.parent_id = b.id WHERE ifnull(@childManagersOnly, 0) = 0) SELECT id FROM below)))
        AND (NOT EXISTS (SELECT 1 FROM @targetGroupIds) OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut JOIN @targetGroupIds g ON g.id = ut.targetGroup_id
                JOIN tblTargetGroups tg ON tg.id = ut.targetGroup_id
                WHERE ut.UserCn = ec.user_id AND (tg.owner_id = @current_user_id
                    OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @current_user_id))))
      GROUP BY ec.trainingEvent_id) c ON c.trainingEvent_id = t.id
WHERE t.mandator_id = @mandator_id
    AND (@startDate IS NULL OR t.startDate >= @startDate) AND (@endDate IS NULL OR t.startDate <= @endDate)
ORDER BY t.startDate
LIMIT ifnull(@recordsPerPage, -1) OFFSET ifnull(@cursorPos, 1) - 1;
