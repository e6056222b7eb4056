-- sp_StatisticsGetEducationOfferings @intTargetGroup, @intUserID: the education offers assigned to the target group (with @intUserID only if that user is in it): id, title, titleForLearners, the count of their modules
SELECT i.id, i.title, i.titleForLearners,
    CAST((SELECT count(*) FROM tblEduOfferModules em WHERE em.eduOffer_id = i.id AND em.isTempVersion = 0) AS int) AS modulesCount
FROM tblEduOfferTargetGroups et
JOIN vItemsCurrent i ON i.id = et.eduOffer_id AND i.deleted IS NULL
WHERE et.targetGroup_id = @intTargetGroup
  AND (@intUserID IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = @intUserID AND ut.targetGroup_id = et.targetGroup_id))
ORDER BY i.title;
