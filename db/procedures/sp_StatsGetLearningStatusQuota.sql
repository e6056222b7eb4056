-- sp_StatsGetLearningStatusQuota @current_user_id, @mandator_id, @itemFilter, @filterValue, @targetGroups typeIntList, @organisationUnits typeGuidList, @cursorPos, @recordsPerPage, @recordsInDatabase (in/out), @childManagersOnly: a page (from row @cursorPos, 1-based; all when @recordsPerPage is NULL) of the mandator's education offers (title containing @filterValue; @itemFilter 0 all, 1 the mandatory ones, 2 the others) with their learning status quota over the users who get them (of the target groups and organisation units given, the units below too unless @childManagersOnly; those the current user may see): how many users, how many passed all its courses, the quota in percent; @recordsInDatabase: how many education offers
DROP TABLE IF EXISTS temp.quota;
CREATE TEMP TABLE quota AS
SELECT i.id AS eduOffer_id, i.title, i.titleForLearners, CAST(count(x.user_id) AS int) AS usersCount, CAST(ifnull(sum(x.allPassed), 0) AS int) AS passedCount,
    CAST(CASE WHEN count(x.user_id) > 0 THEN round(100.0 * sum(x.allPassed) / count(x.user_id), 2) ELSE 0 END AS float) AS quota
FROM vItemsCurrent i
JOIN tblEduOffers e ON e.id = i.id AND e.isTempVersion = 0 AND e.version = i.version
LEFT JOIN (SELECT s.eduOffer_id, s.user_id, count(DISTINCT CASE WHEN s.status = 2 THEN s.item_id END) = count(DISTINCT s.item_id) AS allPassed
    FROM vUserEduOfferItemStatus s JOIN v_Users u ON u.intUserCn = s.user_id AND u.mandator_id = @mandator_id
    WHERE (NOT EXISTS (SELECT 1 FROM @targetGroups) OR u.intUserCn IN (SELECT ut.UserCn FROM tblUsersTargetGroups ut JOIN @targetGroups t ON t.id = ut.targetGroup_id))
      AND (NOT EXISTS (SELECT 1 FROM @organisationUnits) OR u.intUserCn IN (SELECT uo.user_id FROM tblUsersOrganisationUnits uo JOIN vOrganisationUnitsBelow b ON b.id = uo.organisationunit_id
          WHERE b.ancestor_id IN (SELECT id FROM @organisationUnits) AND (ifnull(@childManagersOnly, 0) = 0 OR b.depth = 0)))
      AND dbo.fn_StatsUserVisible(u.intUserCn, @current_user_id) = 1
    GROUP BY s.eduOffer_id, s.user_id) x ON x.eduOffer_id = i.id
WHERE i.mandator_id = @mandator_id AND i.deleted IS NULL AND (@filterValue IS NULL OR i.title LIKE '%' || @filterValue || '%')
  AND (ifnull(@itemFilter, 0) = 0 OR (@itemFilter = 1 AND e.isMandatory = 1) OR (@itemFilter = 2 AND e.isMandatory = 0))
GROUP BY i.id, i.title, i.titleForLearners;
SELECT count(*) AS [@recordsInDatabase] FROM quota;
SELECT CAST(eduOffer_id AS uniqueidentifier) AS eduOffer_id, title, titleForLearners, usersCount, passedCount, CAST(quota AS float) AS quota FROM quota ORDER BY title LIMIT ifnull(@recordsPerPage, -1) OFFSET max(ifnull(@cursorPos, 1) - 1, 0);
