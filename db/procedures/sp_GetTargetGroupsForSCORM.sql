-- sp_GetTargetGroupsForSCORM @mandator_id, @minUsersInTargetGroup, @targetGroup_id, @tgm_user_id, @eduOffer_id: the target groups (of the mandator when given) with at least @minUsersInTargetGroup users, to compare SCORM results by: id, title, usersCount; with @targetGroup_id only the users who are in that target group as well count (and it is not listed itself); only those the user @tgm_user_id manages or owns when given; only those the education offer is assigned to when given
SELECT tg.id, tg.title, CAST(count(ut.UserCn) AS int) AS usersCount
FROM tblTargetGroups tg
LEFT JOIN tblUsersTargetGroups ut ON ut.targetGroup_id = tg.id
    AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups o WHERE o.UserCn = ut.UserCn AND o.targetGroup_id = @targetGroup_id))
WHERE (@mandator_id IS NULL OR tg.mandator_id = @mandator_id) AND (@targetGroup_id IS NULL OR tg.id <> @targetGroup_id)
  AND (@tgm_user_id IS NULL OR tg.owner_id = @tgm_user_id OR EXISTS (SELECT 1 FROM tblTargetGroupManagers m WHERE m.targetGroup_id = tg.id AND m.user_id = @tgm_user_id))
  AND (@eduOffer_id IS NULL OR EXISTS (SELECT 1 FROM tblEduOfferTargetGroups et WHERE et.targetGroup_id = tg.id AND et.eduOffer_id = @eduOffer_id))
GROUP BY tg.id, tg.title
HAVING count(ut.UserCn) >= ifnull(@minUsersInTargetGroup, 0)
ORDER BY tg.title;
