-- sp_GetUsersAndTargetGroupsByUserName @mandatorId, @userNames (typeStringList), @defaultForLibrary: for each login of
-- @userNames a row per target group the mandator's user of that login is in (intUserCn, loginName, userFirstName,
-- userLastName, targetGroupId, targetGroupTitle, rule_id: the assignment rule that made the assignment); one row
-- without a target group for a user in none, and one without a user (intUserCn NULL, loginName the name asked for) for
-- a login no user of the mandator has. With @defaultForLibrary only the target groups whose defaultforlibrary is that
-- value.
SELECT u.intUserCn, CAST(ifnull(u.descUserCn, n.text) AS nvarchar(255)) AS loginName, u.firstname AS userFirstName,
    u.lastname AS userLastName, tg.id AS targetGroupId, tg.title AS targetGroupTitle, utg.rule_id
FROM (SELECT DISTINCT text FROM @userNames) n
LEFT JOIN v_Users u ON u.descUserCn = n.text AND u.mandator_id = @mandatorId
LEFT JOIN tblUsersTargetGroups utg ON utg.UserCn = u.intUserCn
    AND utg.targetGroup_id IN (SELECT id FROM tblTargetGroups WHERE @defaultForLibrary IS NULL OR defaultforlibrary = @defaultForLibrary)
LEFT JOIN tblTargetGroups tg ON tg.id = utg.targetGroup_id
ORDER BY loginName, tg.title;
