-- sp_StatsPlatformGetTargetGroupsWithUsers @mandator_id, @targetGroup_id: the mandator’s target groups (or the one given) with the count of their users
SELECT tg.id, tg.title, CAST((SELECT count(*) FROM tblUsersTargetGroups ut JOIN v_Users u ON u.intUserCn = ut.UserCn
        WHERE ut.targetGroup_id = tg.id AND u.mandator_id = @mandator_id) AS int) AS usersCount
FROM tblTargetGroups tg
WHERE tg.mandator_id = @mandator_id AND (@targetGroup_id IS NULL OR tg.id = @targetGroup_id)
ORDER BY tg.title;
