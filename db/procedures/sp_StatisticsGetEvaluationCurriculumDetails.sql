-- sp_StatisticsGetEvaluationCurriculumDetails @eduOffer_id, @theme_id, @targetGroup_id, @dateRangeStart, @dateRangeEnd: the state of one course (theme) of the education offer over the users who get it (of the target group when given): how many users, how many passed, failed, began it, did not begin it (a status outside the date range counts as none), their average score, the sessions in it begun in the date range and their minutes
SELECT @theme_id AS theme_id, (SELECT title FROM vItemsCurrent WHERE id = @theme_id) AS title,
    CAST(count(DISTINCT x.user_id) AS int) AS usersCount,
    CAST(count(DISTINCT CASE WHEN x.status = 2 THEN x.user_id END) AS int) AS passedCount,
    CAST(count(DISTINCT CASE WHEN x.status = 3 THEN x.user_id END) AS int) AS failedCount,
    CAST(count(DISTINCT CASE WHEN x.status = 1 THEN x.user_id END) AS int) AS inProgressCount,
    CAST(count(DISTINCT CASE WHEN x.status IS NULL THEN x.user_id END) AS int) AS notStartedCount,
    CAST(avg(x.score) AS float) AS averageScore,
    CAST((SELECT count(*) FROM tblThemeSessions ts WHERE ts.theme_id = @theme_id AND ts.user_id IN (SELECT user_id FROM vUserEduOfferItems WHERE eduOffer_id = @eduOffer_id AND item_id = @theme_id
        AND (@targetGroup_id IS NULL OR targetGroup_id = @targetGroup_id))
        AND (@dateRangeStart IS NULL OR ts.startDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR ts.startDate <= @dateRangeEnd)) AS int) AS sessionsCount,
    CAST((SELECT ifnull(sum(DATEDIFF(minute, ts.startDate, ifnull(ts.endDate, ts.lastCommit))), 0) FROM tblThemeSessions ts WHERE ts.theme_id = @theme_id
        AND ts.user_id IN (SELECT user_id FROM vUserEduOfferItems WHERE eduOffer_id = @eduOffer_id AND item_id = @theme_id AND (@targetGroup_id IS NULL OR targetGroup_id = @targetGroup_id))
        AND (@dateRangeStart IS NULL OR ts.startDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR ts.startDate <= @dateRangeEnd)) AS int) AS minutes
FROM (SELECT DISTINCT s.user_id,
        CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.status END AS status,
        CASE WHEN (@dateRangeStart IS NULL OR s.statusDate >= @dateRangeStart) AND (@dateRangeEnd IS NULL OR s.statusDate <= @dateRangeEnd) THEN s.score END AS score
      FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id
      WHERE s.eduOffer_id = @eduOffer_id AND s.item_id = @theme_id
        AND (@targetGroup_id IS NULL OR EXISTS (SELECT 1 FROM tblUsersTargetGroups ut WHERE ut.UserCn = s.user_id AND ut.targetGroup_id = @targetGroup_id))) x;
